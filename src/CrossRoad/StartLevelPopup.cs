/*
 * Slides in a popup showing the flag and name tagged with the given location, holds it, then
 * slides it back out to the left and deactivates it.
 */
using DG.Tweening;
using GameCore;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CrossRoad {
    public class StartLevelPopup : MonoBehaviour {
        Vector3 initPos;
        public Transform flags, names;
        bool ini = false;

        void Awake()
        {
        }

        public void Show(Locations location)
        {
            Debug.LogError("show");
            // The rest position is captured only on the first call, because later calls find the
            // transform offscreen or mid-slide.
            if (!ini)
            {
                ini = true;
                initPos = transform.position;
            }

            gameObject.SetActive(true);



            // Passing true includes inactive children; First throws InvalidOperationException if
            // no child has the location.
            var flag = flags.GetComponentsInChildren<LocationScript>(true).ToList();
            flag.ForEach(x => x.gameObject.SetActive(false));
            flag.Where(x => x.location == location).First().gameObject.SetActive(true);

            var name = names.GetComponentsInChildren<LocationScript>(true).ToList();
            name.ForEach(x => x.gameObject.SetActive(false));
            name.Where(x => x.location == location).First().gameObject.SetActive(true);

            transform.DOKill();
            // Starts 1000 units left of rest and slides in over 0.2 seconds.
            Vector3 outPos = initPos - Vector3.right * 1000;
            transform.position = outPos;
            transform.DOMove(initPos, 0.2f);
            Host.Stop(gameObject);
            Host.Execute(gameObject, 2, ()=> {
                transform.DOMove(outPos, 0.15f).SetEase(Ease.OutQuad).OnComplete(()=> {
                    gameObject.SetActive(false);
                });
            });
        }
    }
}
