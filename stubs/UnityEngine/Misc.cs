// Stand-in for the Unity engine (which these machines cannot run): log, saved settings, JSON,
// events, UI texts and pictures, editor-only attributes and gizmos (which draw nothing: there is
// no renderer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    // Kept in one JSON file; FilePath is the stand-in's setting (tests point it elsewhere).
    public static class PlayerPrefs
    {
        private static string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-standin-playerprefs.json");
        private static Dictionary<string, string> values;

        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values = null;
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(filePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            File.WriteAllText(filePath, JsonSerializer.Serialize(Values));
        }
    }

    // Public fields only, as the engine's serializer takes them.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        /// <summary>
        /// The serializer only sees public members, so a private field marked SerializeField is
        /// never written or read here, while the engine's JsonUtility does handle such fields.
        /// </summary>
        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (!(info.Properties[i].AttributeProvider is FieldInfo field) || field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        // Unreadable JSON throws ArgumentException, as the engine does.
        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public sealed class Sprite : Object
    {
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, while the engine's attribute keeps it in a public
        /// header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped here, while the engine's attribute keeps them in public min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        private List<UnityAction> listeners;

        public void AddListener(UnityAction call)
        {
            listeners = listeners ?? new List<UnityAction>();
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners?.Remove(call);
        }

        public void Invoke()
        {
            if (listeners != null)
            {
                foreach (UnityAction call in listeners.ToArray())
                {
                    call();
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; set; }

        internal override void EngineEnable()
        {
            current = this;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
