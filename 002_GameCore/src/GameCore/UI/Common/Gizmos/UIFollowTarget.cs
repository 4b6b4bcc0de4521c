/// <summary>
/// Добавленный скрипт позволяет элементу всегда быть привязанным к игровому объекту
/// Делается	,это через размещения 3д объекта на определённой позиции, расчитывается позиция, на которой нужно поставить
/// 2д объект, и на неё выставляется 3д объект	
/// </summary>

using GameCore.UI.MainMenu;
using UnityEngine;

namespace GameCore.UI.Common.Gizmos
{
    /// <summary>
    /// Keeps this element's local position over a target in the scene by projecting the target
    /// through its own camera into this element's UI camera. Cameras are looked up once in Start,
    /// so changing the target's layer later keeps using the old camera.
    /// </summary>
    public class UIFollowTarget : MonoBehaviour
    {
        public Transform target;
        public Vector3 relativePosition;
        [System.NonSerialized]
        public Vector3 offsetPosition;
        private Transform mTrans;
        private Camera mGameCamera;
        private Camera mUICamera;
        /// <summary>
        /// Written by SetVisible but not read by LateUpdate; visibility does not change how the
        /// position is computed.
        /// </summary>
        private bool mIsVisible; //< видимость элемента
        [System.NonSerialized]
        public bool isFreezed; // объявляется, когда мы пытаемся 
                               // блокировать связку объекта с UI. По умолчанию false
                               // незамеораживает UI следование элемента за объектом
        public bool disableIfInvisible = true;

        /// <summary>
        /// Тестовый параметр, создающийся для привязки UI элемента к объекту (его последней известной позиции)
        /// </summary>
        private Vector3 lastPos = Vector3.zero;

        private void Awake()
        {
            mTrans = transform;
        }

        private void Start()
        {
            // With no target, the script logs an error and disables itself, so LateUpdate never
            // runs with null cameras.
            if (target != null)
            {
                mGameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
                mUICamera = NGUITools.FindCameraForLayer(gameObject.layer);
            }
            else
            {
                Debug.LogError("Expected to have 'target' set to a valid transform", this);
                enabled = false;
            }
        }
        private void SetVisible(bool val)
        {
            mIsVisible = val;
            // Only the direct children are toggled, not this object, so the transform stays active
            // and can still be positioned.
            for (int i = 0, imax = mTrans.childCount; i < imax; ++i)
                NGUITools.SetActive(mTrans.GetChild(i).gameObject, val);
        }
        /// <summary>
        /// Вызывается раз за кадр после всех методов Update
        /// переносит положение UI элемента к положению объекта
        /// </summary>
        private void LateUpdate()
        {
            if (target != null)
            {
                // lastPos is refreshed only while not frozen. Unfreezing makes the element jump
                // back to the target on the next frame.
                if(!isFreezed)
                    lastPos = target.position;
                // relativePosition is set in the inspector and offsetPosition at runtime. Both are
                // added after the rounded projection, so they are in local UI units.
                Vector3 pos = GetActualPosition(mGameCamera, mUICamera, lastPos, mTrans) 
                    + relativePosition + offsetPosition;

                mTrans.localPosition = pos;
            }
        }
        public static Vector3 GetActualPosition(Camera targCamera, Camera uiCamera, Vector3 targPos, Transform element)
        {
            // Returns zero when the camera or element is missing. The element then snaps to
            // relativePosition + offsetPosition in LateUpdate.
            if (targCamera == null || element == null)
                return Vector3.zero;
            var newPos = targCamera.WorldToViewportPoint(targPos);
            // This writes element.position as a side effect. The caller then overwrites the local
            // position with the rounded value.
            element.position = uiCamera.ViewportToWorldPoint(newPos);
            newPos = element.localPosition;
            // Rounding to whole units keeps NGUI widgets on whole pixels, for example 12.6 becomes
            // 13. Z is zeroed so depth does not drift.
            newPos.x = Mathf.RoundToInt(newPos.x);
            newPos.y = Mathf.RoundToInt(newPos.y);
            newPos.z = 0f;
            return newPos;
       }

        public static Vector3 GetActualPosition(Camera targCamera, Camera uiCamera, Transform targ, Transform element)
        {
            if (targCamera == null || targ == null || element == null)
                return Vector3.zero;
            var newPos = targCamera.WorldToViewportPoint(targ.position);
            element.position = uiCamera.ViewportToWorldPoint(newPos);
            newPos = element.localPosition;
            newPos.x = Mathf.RoundToInt(newPos.x);
            newPos.y = Mathf.RoundToInt(newPos.y);
            newPos.z = 0f;
            return newPos;
        }
        public static Vector3 GetActualPosition(Transform targ, Transform element)
        {
            if (targ == null || element == null) return Vector3.zero;
            
            // Both cameras are searched on every call here, so this overload costs more than the
            // ones that take cameras.
            var targCamera = NGUITools.FindCameraForLayer(targ.gameObject.layer);
            var uiCamera = NGUITools.FindCameraForLayer(element.gameObject.layer);
            var newPos = targCamera.WorldToViewportPoint(targ.position);
            //Перепись позиции относительно камеры
            element.position = uiCamera.ViewportToWorldPoint(newPos);
            newPos = element.localPosition;
            newPos.x = Mathf.RoundToInt(newPos.x);
            newPos.y = Mathf.RoundToInt(newPos.y);
            newPos.z = 0f;
            return newPos;
        }

        /// <summary>
        /// Unlike the other overloads, this one returns screen coordinates from the main menu's
        /// parent camera, not a local position, and moves nothing.
        /// </summary>
        public static Vector3 GetActualPosition(Transform targ)
        {
            if (targ == null) return Vector3.zero;

            var targCamera = NGUITools.FindCameraForLayer(targ.gameObject.layer);
            var uiCamera = UIMainMenu.instance.transform.parent.GetComponent<Camera>();
            var newPos = targCamera.WorldToViewportPoint(targ.position);
            
            return uiCamera.ViewportToScreenPoint(newPos);
        }
    } 
}
