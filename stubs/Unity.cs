// Stand-in for the host game's API (the game and its engine are not here): the few UnityEngine
// types the mod touches and the game's visuals that it patches. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Entities.Static.Layout;
using UnityEngine;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ", " + z.ToString("0.0") + ")";
    }

    /// <summary>The host sets deltaTime before it runs a frame's Update calls.</summary>
    public static class Time
    {
        public static float deltaTime { get; set; }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        /// <summary>Degrees about X, Y and Z; Y is the heading.</summary>
        public Vector3 localEulerAngles { get; set; }
        public Transform parent { get; private set; }
        public int childCount => m_children.Count;

        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform newParent)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localEulerAngles = localEulerAngles + new Vector3(xAngle, yAngle, zAngle);
    }

    public class GameObject
    {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public string name { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => (T)m_components.Find(c => c is T);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            m_components.Add(component);
            return component;
        }

        /// <summary>Calls the method of that name, public or not, on every component that has it.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in m_components.ToArray())
                component.GetType()
                    .GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null)
                    ?.Invoke(component, null);
        }
    }
}

namespace Mafi.Unity.Entities.Static
{
    /// <summary>The visual of a static entity (a building).</summary>
    public class StaticEntityMb : MonoBehaviour
    {
        public ILayoutEntity Entity { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(ILayoutEntity entity) => Entity = entity;
    }
}

namespace Mafi.Unity.Ships
{
    /// <summary>The visual of a cargo ship.</summary>
    public class CargoShipMb : MonoBehaviour
    {
        /// <summary>Degrees the model rolls on the waves.</summary>
        public const float WAVE_ROLL = 4f;

        public CargoShipV2 Ship { get; set; }

        /// <summary>Puts the model at the ship's position (Unity's Y is up) and rolls it on the waves.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderUpdate()
        {
            transform.localPosition = new Vector3(Ship.Position.X, Ship.Position.Z, Ship.Position.Y);
            transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, WAVE_ROLL);
        }
    }
}

namespace Mafi.Unity.Ships.Modules
{
    public class CargoShipModuleMb : MonoBehaviour
    {
        public CargoShipModule Module { get; internal set; }
    }

    /// <summary>Makes the visual object of a ship's cargo module.</summary>
    public class CargoShipModuleMbFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CargoShipModuleMb CreateModuleMb(CargoShipV2 ship, CargoShipModule module, Transform parent)
        {
            var go = new GameObject(module.Prototype.Id.ToString());
            go.transform.SetParent(parent);
            var mb = go.AddComponent<CargoShipModuleMb>();
            mb.Module = module;
            return mb;
        }
    }
}
