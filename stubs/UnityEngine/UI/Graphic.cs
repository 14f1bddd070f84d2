// Stand-in for Unity's CanvasRenderer and UI Graphic/Image/Text (plain: they hold colour, alpha, sprite and text; nothing drawn); see README.md.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;

        public float GetAlpha() { return m_Alpha; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        private static readonly List<Graphic> s_Fading = new List<Graphic>();
        private float m_FadeFrom, m_FadeTo, m_FadeTime, m_FadeDuration;
        private bool m_FadeUnscaled;

        /// <summary>
        /// The stub only stores the colour; in Unity, setting a different colour also marks the
        /// graphic's vertices dirty for a redraw.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }

        static Graphic()
        {
            Engine.BeforeUpdate += StepFades;
        }

        // Moves the canvas renderer's alpha to 'alpha' over 'duration' seconds (game time, or real time).
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            s_Fading.Remove(this);
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                canvasRenderer.SetAlpha(alpha);
                return;
            }
            m_FadeFrom = canvasRenderer.GetAlpha();
            m_FadeTo = alpha;
            m_FadeTime = 0f;
            m_FadeDuration = duration;
            m_FadeUnscaled = ignoreTimeScale;
            s_Fading.Add(this);
        }

        private static void StepFades()
        {
            foreach (Graphic g in s_Fading.ToArray())
            {
                if (g == null || !g.gameObject.activeInHierarchy)
                {
                    s_Fading.Remove(g);
                    continue;
                }
                g.m_FadeTime += g.m_FadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                g.canvasRenderer.SetAlpha(Mathf.Lerp(g.m_FadeFrom, g.m_FadeTo, g.m_FadeTime / g.m_FadeDuration));
                if (g.m_FadeTime >= g.m_FadeDuration)
                {
                    s_Fading.Remove(g);
                }
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }
}
