// Stand-ins for analytics (UnityEngine.Analytics), the camera shake (ProCamera2D), the weapon
// trail (XftWeapon), the 2dxFX sprite effects and FastPool: they hold what is set and do nothing.
using UnityEngine;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) { }
    }
}

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DShake : MonoBehaviour
    {
        public void ShakeUsingPreset(int presetIndex) { }
    }
}

namespace XftWeapon
{
    public class XWeaponTrail : MonoBehaviour
    {
        public bool active;
        public void Activate() { active = true; }
        public void Deactivate() { active = false; }
    }
}

public class _2dxFX_Shiny_Reflect : MonoBehaviour { public Renderer renderer; }
public class _2dxFX_GoldFX : MonoBehaviour { public Renderer renderer; }
public class _2dxFX_Lightning : MonoBehaviour { public Renderer renderer; }
public class FastPool : MonoBehaviour { }
