// Stand-in for TextMesh Pro: the 3D text component whose text the game sets.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text;
    }
}
