// Stand-in for Unity's cameras, audio, renderers, UI, TextMeshPro and the Input System: they hold their state, nothing is drawn or played.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each Unity type keeps only the fields the game uses. AudioSource.Play only prints the clip's
    /// name. InputValue wraps one Vector2, and a nonzero x counts as pressed.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float spatialBlend;

        public void Play() => Console.WriteLine("[sound] " + clip?.name);
    }

    public class SkinnedMeshRenderer : Behaviour
    {
    }

    public class Texture2D : Object
    {
    }

    public class Gradient
    {
    }

    public class GraphicsBuffer
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : Behaviour
    {
    }

    public class InputValue
    {
        readonly Vector2 value;

        internal InputValue(Vector2 value)
        {
            this.value = value;
        }

        public bool isPressed => value.x != 0;

        public TValue Get<TValue>() where TValue : struct
        {
            return (TValue)(object)value;
        }
    }
}

namespace Unity.Mathematics
{
    public static class math
    {
    }
}
