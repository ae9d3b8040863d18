/*
 * Pooled container that owns a list of collectables. On despawn it returns each collectable not
 * yet activated to the main pool, empties the list, and then returns itself.
 */
using FluxUnity;
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
	public abstract class BaseCollectibleContainer : Spawnable
	{
		protected List<ICollectable> _CollectableList;
		public List<ICollectable> CollectableList	{ get { return _CollectableList; } }

		public override void Despawn()
		{
			if (_CollectableList != null && _CollectableList.Count > 0)
			{
				for (int i = 0; i < _CollectableList.Count; i++)
				{
					// Activated collectables are skipped because they finish and despawn on their
					// own path. An activated Egg has also already taken itself off this list
					// through Remove.
					if (!_CollectableList[i].Activated)
					{
						FlyAngryStore.Instance.MainPool.Despawn(_CollectableList[i].GameObject);
					}
				}

				_CollectableList.Clear();
			}

			FlyAngryStore.Instance.MainPool.Despawn(gameObject);
		}

		/// <summary>
		/// Egg.StartMagnet calls this, so the egg is not pooled a second time when the container
		/// despawns.
		/// </summary>
		public void Remove(ICollectable cObj)
		{
			_CollectableList.Remove(cObj);
		}
	}
}
