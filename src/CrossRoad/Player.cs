/*
 * Turns the player's hold input into the traffic light each frame: holding the mouse button or a
 * touch gives green, and releasing gives red. The light is forced red while the pointer is over
 * UI, the game is over, or the start-level popup is showing.
 */
using UnityEngine;

using UnityEngine.EventSystems;

namespace CrossRoad {
    public class Player : MonoBehaviour {
        public Camera camera = null;
        public PlayerTraffic playerTraffic = null;


        public City CurrentCity {
            get {
                return GameManager.Ins.CurrentCity;
            }
        }

        void Start() {

        }

        void Press() {

        }

        void UnPress() {

        }

        void Update() {
            if (EventSystem.current.IsPointerOverGameObject() ||
                EventSystem.current.IsPointerOverGameObject( 0 ) ||
                GameManager.IsGameOver ||
                GamePanel.Instance.startLevelPopup.gameObject.activeInHierarchy
            ) {
                GameManager.Ins.RedLight();
                return;
            }
            if (Input.GetMouseButton( 0 ) && Input.mousePosition.y < Screen.height * 1.0f) {
                GameManager.Ins.GreenLight();
            } else {
                GameManager.Ins.RedLight();
            }
        }
    }
}
