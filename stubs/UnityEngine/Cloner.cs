// Stand-in for Unity: Object.Instantiate. A copy of a GameObject's hierarchy gets copies of its
// components with their serialized field values; a reference that pointed inside the copied hierarchy
// points at the copy, and the copy wakes once it is complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static int busy;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Under a parent the copy keeps its local place, unless a world position and rotation are given.</summary>
        public static T Instantiate<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? at) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Unlike Unity, whose Instantiate can also copy a ScriptableObject or other asset,
            // this stub throws for anything but a GameObject or a Component.
            if (source == null) throw new ArgumentException("Only a GameObject or a Component can be copied, and this original is neither.");

            var map = new Dictionary<Object, Object>();
            busy++;
            GameObject copy;
            try
            {
                copy = CopyTree(source, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);

                var t = copy.transform;
                if (parent != null) t.SetParent(parent, false);
                if (at.HasValue) { t.position = at.Value.position; t.rotation = at.Value.rotation; }
                else if (parent == null) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            }
            finally { busy--; }
            if (busy == 0) Engine.Reconcile(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(map.Count == 0 ? source.name + "(Clone)" : source.name) { tag = source.tag, layer = source.layer };
            copy.SetActiveWithoutNotify(source.activeSelf);
            map[source] = copy;
            var st = source.transform;
            if (st is RectTransform) copy.transform.BecomeRect();
            var ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            if (st is RectTransform sr && ct is RectTransform cr)
            {
                cr.anchorMin = sr.anchorMin; cr.anchorMax = sr.anchorMax; cr.pivot = sr.pivot;
                cr.sizeDelta = sr.sizeDelta; cr.anchoredPosition = sr.anchoredPosition;
            }
            map[st] = ct;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)cc).enabledValue = b.enabledValue;
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in st.children)
            {
                if (child.destroyed) continue;
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldsOf(source.GetType()))
            {
                var value = CopyValue(f.GetValue(source), map, out bool keep);
                if (!keep) f.SetValue(target, value);
            }
        }

        /// <summary>For the game's own types the serialized fields (public or [SerializeField]); for the
        /// stand-in's components all their own state.</summary>
        static List<FieldInfo> FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            bool engineType = type.Assembly == typeof(Object).Assembly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.Attributes.HasFlag(FieldAttributes.NotSerialized) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    list.Add(f);
                }
            fieldCache[type] = list;
            return list;
        }

        /// <summary>Copies a field value as Unity's serializer would; keep is set for values that are not
        /// serialized (events, dictionaries and such), which stay as the new component made them.</summary>
        static object CopyValue(object value, Dictionary<Object, Object> map, out bool keep)
        {
            keep = false;
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case UnityEventBase _: keep = true; return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map, out _), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, out _));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType) return value;
            if (!type.Attributes.HasFlag(TypeAttributes.Serializable)) { keep = true; return value; }
            var copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
