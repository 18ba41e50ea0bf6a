using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Efa.Character
{
	/// <summary>
	/// An avatar rig: a body and a head asset with their skeletons, and the Animation that plays
	/// clips on them. Applying a worn asset binds its skinned parts to the rig's bones of the
	/// same names; shoe parameters raise the body by the shoe's height.
	/// </summary>
	public class CharacterComponent : MonoBehaviour
	{
		public EfaRootComponent Body;
		public EfaRootComponent Head;
		public Animation Animation;
		public Action<string> LoggerInterface;

		private float _heelHeight;
		private float _shoeHeight;
		private readonly Dictionary<SkinnedMeshRenderer, Transform[]> _ownBones = new Dictionary<SkinnedMeshRenderer, Transform[]>();

		public void Apply(EfaRootComponent asset)
		{
			foreach (SkinnedMeshRenderer skinned in asset.SkinnedMeshRenderers)
			{
				if (!_ownBones.ContainsKey(skinned))
				{
					_ownBones.Add(skinned, skinned.bones);
				}
				var bones = new Transform[skinned.bones.Length];
				for (int i = 0; i < bones.Length; i++)
				{
					Transform own = skinned.bones[i];
					bones[i] = own != null ? FindRigBone(own.name) : null;
					if (bones[i] == null)
					{
						bones[i] = own;
						Log(string.Format("{0}: the rig has no bone {1}", asset.name, own != null ? own.name : "(none)"));
					}
				}
				skinned.bones = bones;
				skinned.rootBone = skinned.rootBone != null ? FindRigBone(skinned.rootBone.name) ?? skinned.rootBone : null;
			}
		}

		public void Unapply(EfaRootComponent asset)
		{
			foreach (SkinnedMeshRenderer skinned in asset.SkinnedMeshRenderers)
			{
				Transform[] own;
				if (_ownBones.TryGetValue(skinned, out own))
				{
					skinned.bones = own;
					skinned.rootBone = Array.Find(own, bone => bone != null);
					_ownBones.Remove(skinned);
				}
			}
		}

		public void SetShoesParameters(float heelHeight, float shoeHeight)
		{
			_heelHeight = heelHeight;
			_shoeHeight = shoeHeight;
		}

		/// <summary>Places the body at the height the current shoes give it.</summary>
		public void ValidateHeel()
		{
			if (Body == null)
			{
				return;
			}
			Vector3 position = Body.transform.localPosition;
			Body.transform.localPosition = new Vector3(position.x, _heelHeight + _shoeHeight, position.z);
		}

		private Transform FindRigBone(string boneName)
		{
			Transform bone = null;
			if (Body != null && Body.Bones.TryGetValue(boneName, out bone))
			{
				return bone;
			}
			if (Head != null && Head.Bones.TryGetValue(boneName, out bone))
			{
				return bone;
			}
			return null;
		}

		private void Log(string message)
		{
			if (LoggerInterface != null)
			{
				LoggerInterface(message);
			}
		}
	}
}
