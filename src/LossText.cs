using TMPro;
using UnityEngine;

public class LossText : MonoBehaviour
{
    public TextMeshProUGUI text;
    // Start is called before the first frame update
    void Start()
    {
        // PlayerState must be set before this object starts.
        text.SetText("Eliminted in " + LocalGameManager.Instance.PlayerState.EliminatedInPlace + ". Place");
    }
}
