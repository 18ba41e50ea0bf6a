// Stand-in for the Unity engine (UnityEngine.Transform): position, rotation and scale in a
// parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> Children = new List<Transform>();
		private Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		public int childCount
		{
			get { return Children.Count; }
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (_parent != null)
				_parent.Children.Remove(this);
			_parent = newParent;
			if (newParent != null)
				newParent.Children.Add(this);
			// Only position and rotation are put back here. Unity's SetParent with
			// worldPositionStays also changes localScale so that the world scale stays the same;
			// in this stub, localScale is left unchanged.
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
			if (wasActive != gameObject.activeInHierarchy)
				PlayerLoop.ActiveChanged(gameObject, gameObject.activeInHierarchy);
		}

		public Transform GetChild(int index)
		{
			return Children[index];
		}

		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (var part in path.Split('/'))
			{
				current = current.Children.FirstOrDefault(c => c.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		/// <summary>Turns the transform by the Euler angles, about its own axes.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		private static float Divide(float value, float by)
		{
			return by == 0f ? 0f : value / by;
		}

		public IEnumerator GetEnumerator()
		{
			return Children.ToArray().GetEnumerator();
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (var child in Children.ToArray())
				foreach (var t in child.SelfAndDescendants())
					yield return t;
		}

		internal string Path()
		{
			return _parent == null ? "/" + name : _parent.Path() + "/" + name;
		}
	}
}
