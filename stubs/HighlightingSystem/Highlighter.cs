// Stand-in for the HighlightingSystem package's Highlighter component: keeps whether the constant highlight is on and its colour.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public bool isOn;
        public Color color = Color.yellow;
        public Renderer[] renderers = new Renderer[0];

        public void ConstantParams(Color color) { this.color = color; }
        public void ConstantOn(float time = 0.25f) { isOn = true; }
        public void ConstantOn(Color color, float time = 0.25f) { this.color = color; isOn = true; }
        public void ConstantOff(float time = 0.25f) { isOn = false; }
        public void ConstantOffImmediate() { isOn = false; }
        // Collects again the renderers the highlight covers, after materials or children changed.
        public void ReinitMaterials() { renderers = GetComponentsInChildren<Renderer>(); }
    }
}
