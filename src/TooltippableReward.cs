/*
 * Shows a floating stats card above a reward. On Awake it creates the card from a prefab two units
 * above the object, finds the amount text, icon and health text by child name, and fills them if a
 * reward is already set. SetReward stores a reward and fills the card again, and the health text
 * colour can be switched to green or red. Each frame the card takes the camera's rotation.
 */
using System;
using ExtensionMethods;
using model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TooltippableReward : MonoBehaviour
{
    
    public GameObject rewardStatsPrefab;
    
    private TextMeshProUGUI rewardAmountText;
    private Image rewardIcon;
    private TextMeshProUGUI rewardHealthText;
    
    public Sprite experienceIcon;
    public Sprite goldIcon;
    public Sprite unitsIcon;
    
    /// <summary>
    /// Nullable, so the card stays blank until a reward is given; Awake runs during Instantiate,
    /// before any SetReward call on a new instance.
    /// </summary>
    private RewardDef? _reward;
    private Camera mainCamera;
    private GameObject rewardStatsObj;
    
    void Awake () {
        mainCamera = Camera.main;
        rewardStatsObj = Instantiate(rewardStatsPrefab, this.transform, false);
        // The world position is shifted after parenting, so the card sits two units above the
        // reward.
        rewardStatsObj.transform.position += new Vector3(0,2,0);
        // The prefab must contain children named RewardAmount, RewardIcon and HealthAmount; if one
        // is missing, Find returns null and the GetComponent call throws.
        rewardAmountText = rewardStatsObj.transform.Find("RewardAmount").GetComponent<TextMeshProUGUI>();
        
        rewardIcon = rewardStatsObj.transform.Find("RewardIcon").GetComponent<Image>();
        rewardHealthText = rewardStatsObj.transform.Find("HealthAmount").GetComponent<TextMeshProUGUI>();
        
        UpdateText();
    }

    void Update () {
        if (rewardStatsObj != null)
        {
            // Copying the camera's rotation keeps the card parallel to the screen, rather than
            // pointing it at the camera's position.
            rewardStatsObj.transform.rotation = mainCamera.transform.rotation;
        }
    }

    public void SetReward(RewardDef reward)
    {
        _reward = reward;
        UpdateText();
    }

    public void SetRewardHealthGreen()
    {
        rewardHealthText.color = Color.green;
    }

    public void SetRewardHealthRed()
    {
        rewardHealthText.color = Color.red;
    }
    
    private void UpdateText()
    {
        // Without a reward, the card keeps whatever text it already shows.
        if (_reward == null)
        {
            return;
        }

        var reward = _reward.Value;

        if (rewardAmountText != null)
        {
            rewardAmountText.text = reward.FullRewardText();
        }

        if (rewardIcon != null)
        {
            rewardIcon.sprite = IconByRewardType(reward.Type);
        }

        if (rewardHealthText != null)
        {
            rewardHealthText.text = reward.Health.ToString();
        }
    }

    private Sprite IconByRewardType(RewardType reward)
    {
        Sprite icon;
        switch (reward)
        {
            case RewardType.Gold:
                icon = goldIcon;
                break;
            case RewardType.Exp:
                icon = experienceIcon;
                break;
            case RewardType.Reroll:
                // A reroll brings new units, so it shares the units icon.
                icon = unitsIcon;
                break;
            default:
                // Any reward type other than gold, experience or reroll throws here, so a new type
                // needs its own icon case.
                throw new ArgumentOutOfRangeException(nameof(reward), reward, null);
        }

        return icon;
    }
}
