// Stand-in for the Unity engine's serialization: which fields it keeps (public or [SerializeField], not
// [NonSerialized], of a serializable type), the defaults it gives them, the copy Instantiate makes, and
// UnityEngine.JsonUtility over the same fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    static class Serializer
    {
        static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type type) => type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            // Arrays and lists of arrays or lists pass this check recursively, while Unity does
            // not serialize nested or jagged collections.
            if ((type.IsArray && type.GetArrayRank() == 1) || IsList(type)) return IsSerializable(ElementType(type));
            return type.IsSerializable && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? "").StartsWith("System");
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && !field.IsInitOnly && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>Gives null serialized fields the values the engine gives them: "", empty lists, new instances.</summary>
        internal static void InitFields(object target, int depth)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null || typeof(Object).IsAssignableFrom(type) || type.IsValueType) continue;
                if (type == typeof(string)) field.SetValue(target, "");
                else if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (IsList(type)) field.SetValue(target, Activator.CreateInstance(type));
                else if (depth < 7)
                {
                    object value = Activator.CreateInstance(type, true);
                    InitFields(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            if (original is not Component && original is not GameObject)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(pair => pair.Key is Component and not Transform))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (parent is null)
            {
                clone.transform.localPosition = source.transform.position;
                clone.transform.localRotation = source.transform.rotation;
                clone.isAsset = false;
                Engine.LiveChanged(clone, false);
            }
            else
            {
                clone.transform.SetParent(parent, false);
                clone.isAsset = false;
            }
            return (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            Transform from = source.transform;
            GameObject copy = from is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copy.isAsset = true;
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            Transform to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform rect) ((RectTransform)to).sizeDelta = rect.sizeDelta;
            map[source] = copy;
            map[from] = to;
            foreach (Component component in source.components.Where(c => c is not Transform))
            {
                var instance = (Component)Activator.CreateInstance(component.GetType(), true);
                instance.gameObject = copy;
                copy.components.Add(instance);
                map[component] = instance;
            }
            foreach (Transform child in from.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(to, false);
                childCopy.isAsset = false;
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in Fields(from.GetType()))
            {
                field.SetValue(to, CopyValue(field.GetValue(from), field.FieldType, map));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(type);
                    foreach (object item in list) listCopy.Add(CopyValue(item, ElementType(type), map));
                    return listCopy;
            }
            if (type.IsValueType) return value;
            object copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }

        internal static void WriteJson(Utf8JsonWriter writer, object value, Type type)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type.IsArray || IsList(type))
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value ?? Array.Empty<object>()) WriteJson(writer, item, ElementType(type));
                writer.WriteEndArray();
            }
            else
            {
                value ??= Activator.CreateInstance(type, true);
                writer.WriteStartObject();
                // Fields that hold engine objects are left out, whereas Unity's JsonUtility writes
                // such references as an object with an instanceID.
                foreach (FieldInfo field in Fields(type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)))
                {
                    writer.WritePropertyName(field.Name);
                    WriteJson(writer, field.GetValue(value), field.FieldType);
                }
                writer.WriteEndObject();
            }
        }

        internal static object ReadJson(JsonElement element, Type type)
        {
            if (type == typeof(string)) return element.GetString();
            if (type == typeof(bool)) return element.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, element.GetInt64());
            if (type == typeof(float)) return element.GetSingle();
            if (type.IsPrimitive) return Convert.ChangeType(element.GetDouble(), type);
            if (type.IsArray || IsList(type))
            {
                var items = element.EnumerateArray().Select(item => ReadJson(item, ElementType(type))).ToList();
                IList list = type.IsArray ? Array.CreateInstance(ElementType(type), items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                return list;
            }
            object value = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in Fields(type))
            {
                if (element.TryGetProperty(field.Name, out JsonElement property)) field.SetValue(value, ReadJson(property, field.FieldType));
            }
            return value;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream)) Serializer.WriteJson(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // This builds any type, engine objects included, whereas Unity's FromJson rejects
            // MonoBehaviour and ScriptableObject types and needs FromJsonOverwrite for them.
            return (T)Serializer.ReadJson(document.RootElement, typeof(T));
        }
    }
}
