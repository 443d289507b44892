/*
 * Provides the helpers every room builder composes. Obj creates and places a GameObject. Add and
 * Asset create or reuse a component, or create a ScriptableObject, and pass name, value pairs
 * through Set to Engine.Set. Sprite, Box, Body, Solid, Interactable and Text stack renderers,
 * colliders, bodies and TextMeshPro text onto objects made by Obj.
 */
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using Zenravo.Audio;

namespace Example
{
    /// <summary>
    /// The wiring that repeats across rooms: objects, components with their serialized fields,
    /// colliders, bodies, sprites and sound configs, as a level designer sets them in the editor.
    /// </summary>
    public static class Build
    {
        public static GameObject Obj(string name, float x, float y, Transform parent = null, string layer = null, string tag = null)
        {
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            // Position is always local, so x and y are offsets from the parent when one is given,
            // and z is pinned to 0.
            go.transform.localPosition = new Vector3(x, y, 0f);
            if (layer != null) go.layer = LayerMask.NameToLayer(layer);
            if (tag != null) go.tag = tag;
            return go;
        }

        /// <summary>Adds a component and sets its fields from name, value pairs.</summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // A component already on the object is reused, so calling Add twice for one type sets
            // fields on a single instance instead of stacking two.
            var component = go.GetComponent<T>() ?? go.AddComponent<T>();
            return Set(component, fields);
        }

        public static T Asset<T>(params object[] fields) where T : ScriptableObject => Set(ScriptableObject.CreateInstance<T>(), fields);

        public static T Set<T>(T target, params object[] fields)
        {
            // Fields come in name, value pairs, each name a string: Set(t, "a", 1, "b", 2) makes
            // two Engine.Set calls, first for a and then for b.
            for (int i = 0; i < fields.Length; i += 2) Engine.Set(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        public static SpriteRenderer Sprite(GameObject go, Color color)
        {
            var sr = Add<SpriteRenderer>(go);
            sr.sprite = new Sprite(go.name);
            sr.color = color;
            return sr;
        }

        public static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
        {
            // Unlike Add, this always adds a new collider, so each call gives the object one more
            // box, centred on it.
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = trigger;
            return box;
        }

        public static Rigidbody2D Body(GameObject go, RigidbodyType2D type, float mass = 1f)
        {
            var rb = Add<Rigidbody2D>(go);
            rb.bodyType = type;
            rb.mass = mass;
            // Every body made here has rotation frozen, so agents, crates and doors stay upright.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            return rb;
        }

        /// <summary>A solid, sprite-drawn block centred on x, y.</summary>
        public static GameObject Solid(string name, float x, float y, float width, float height, Transform parent = null, string layer = "Ground")
        {
            var go = Obj(name, x, y, parent, layer);
            Box(go, width, height);
            Sprite(go, Color.gray);
            return go;
        }

        /// <summary>An object the player reaches with interact: on the interactable layer, with a trigger.</summary>
        public static GameObject Interactable(string name, float x, float y, Transform parent, Color color)
        {
            var go = Obj(name, x, y, parent, "Interactable");
            Box(go, 0.8f, 0.8f, true);
            Sprite(go, color);
            return go;
        }

        /// <summary>
        /// Each call wraps one FMOD event path in a fresh AudioConfigSO, even when the path
        /// repeats.
        /// </summary>
        public static AudioConfigSO Sound(string path) => Asset<AudioConfigSO>("EventReference", EventReference.Find(path));

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var go = Obj(name, 0f, 0f, parent);
            go.AddComponent<RectTransform>();
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        public static int Mask(params string[] layers) => LayerMask.GetMask(layers);

        public static List<T> List<T>(params T[] items) => new List<T>(items);
    }
}
