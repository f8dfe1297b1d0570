using UnityEngine;

namespace ARPGFX 
{
		/// <summary>
		/// Spins the transform continuously by rotateVector degrees per second, in local or world
		/// space.
		/// </summary>
		public class ARPGFXRotation : MonoBehaviour {
		
			[Header("Rotate axises by degrees per second")]
			public Vector3 rotateVector = Vector3.zero;
			// World rotates around World space.
			// Local rotates around Local space. 
			public enum spaceEnum
			{
				Local,
				World
			};
		
			public spaceEnum rotateSpace;
		
			// Use this for initialization
			void Start () {
		
			}
		
			// Update is called once per frame
			void Update () {
		
				if (rotateSpace == spaceEnum.Local)
				{
					// Scaling by deltaTime keeps the speed independent of frame rate.
					transform.Rotate (rotateVector * Time.deltaTime);
				}
				if (rotateSpace == spaceEnum.World) 
				{
					transform.Rotate (rotateVector * Time.deltaTime, Space.World);
				}
		
			}
		
		}

}
