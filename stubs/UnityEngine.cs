// Stand-in for Unity's engine: a GameObject holding its components, and the Transform that links
// it to its parent and children.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string ToString() => $"{gameObject.name} ({GetType().FullName})";
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        /// <summary>
        /// Only adds to the new parent's children and never leaves the old one's, unlike Unity,
        /// which moves the transform.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component { }

    public class GameObject
    {
        public string name;
        private readonly List<Component> components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (var type in components.Prepend(typeof(Transform)))
            {
                var component = (Component)Activator.CreateInstance(type);
                component.gameObject = this;
                this.components.Add(component);
            }
        }

        public Transform transform => (Transform)components[0];

        public Component[] GetComponentsInChildren(Type type) => components.Where(type.IsInstanceOfType)
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren(type))).ToArray();
    }
}
