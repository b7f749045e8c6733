// Stand-in for the engine's ScrollRect (UnityEngine.UI), written for this project: only what src/ calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The normalized position is computed from where the content lies in the viewport; setting it moves the content.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [NonSerialized] Vector2 lastMin, lastMax, lastView;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();

        // 0 when the content's bottom is at the view's bottom, 1 when its top is at the view's top.
        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

        static float Axis(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        // The content's rect in the view's local space.
        void ContentBounds(out Vector2 min, out Vector2 max)
        {
            Rect r = content.rect;
            Vector3 a = View.InverseTransformPoint(content.TransformPoint(new Vector3(r.x, r.y, 0)));
            Vector3 b = View.InverseTransformPoint(content.TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0)));
            min = new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
            max = new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        float GetNormalized(int axis)
        {
            if (content == null) return 0;
            ContentBounds(out Vector2 min, out Vector2 max);
            Rect view = View.rect;
            float viewMin = axis == 0 ? view.x : view.y;
            float hidden = Axis(max, axis) - Axis(min, axis) - (axis == 0 ? view.width : view.height);
            if (hidden <= 0) return viewMin > Axis(min, axis) ? 1 : 0;
            return (viewMin - Axis(min, axis)) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            ContentBounds(out Vector2 min, out Vector2 max);
            Rect view = View.rect;
            float viewMin = axis == 0 ? view.x : view.y;
            float hidden = Axis(max, axis) - Axis(min, axis) - (axis == 0 ? view.width : view.height);
            float delta = viewMin - value * hidden - Axis(min, axis);
            if (Math.Abs(delta) < 0.001f) return;
            Vector3 shift = axis == 0 ? new Vector3(delta, 0, 0) : new Vector3(0, delta, 0);
            content.position = content.position + View.TransformPoint(shift) - View.TransformPoint(new Vector3(0, 0, 0));
        }

        void OnEnable() { Changed(); }

        // Whether the content or the view moved or changed size since the last look.
        bool Changed()
        {
            if (content == null) return false;
            ContentBounds(out Vector2 min, out Vector2 max);
            Rect r = View.rect;
            var view = new Vector2(r.width, r.height);
            bool changed = min != lastMin || max != lastMax || view != lastView;
            lastMin = min;
            lastMax = max;
            lastView = view;
            return changed;
        }

        // As in the engine, onValueChanged is sent once a frame, after the content has moved.
        void LateUpdate()
        {
            if (Changed()) onValueChanged.Invoke(normalizedPosition);
        }
    }
}
