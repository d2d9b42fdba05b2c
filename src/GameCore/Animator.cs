using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public static class Animator
    {
        /// Counts the label up to value over duration, from its current number or from 0.
        public static IEnumerator IterateValue(Text text, int value, float duration, bool fromCurrent)
        {
            int start = 0;
            if (fromCurrent)
            {
                int.TryParse(text.text, out start);
            }
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                text.text = Mathf.RoundToInt(Mathf.Lerp(start, value, t / duration)).ToString();
                yield return null;
            }
            text.text = value.ToString();
        }
    }
}
