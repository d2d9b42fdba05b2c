/*
 * Shows the city's level plus one on a TextMeshPro; level 0 shows "1". The text is set at Start
 * and on every enable.
 */
using TMPro;
using UnityEngine;

namespace CrossRoad
{
    public class LevelText : MonoBehaviour
    {
        public TextMeshPro level;
        public City city;
        private void Start()
        {
            level.text = (city.level+ 1).ToString();
        }

        private void OnEnable()
        {
            level.text = (city.level + 1).ToString();
        }
    }
}
