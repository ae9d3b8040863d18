/*
 * An object pool keyed by the hash code of a component's type. Recycle calls OnRecycled, queues
 * the item under its type, and parents it under an inactive bin. Spawn dequeues a pooled item for
 * the prefab's ISpawnable type or instantiates a new one, calling OnSpawned either way.
 * InitializeQueue sets a queue's cap and pre-fills it. A coroutine trims every queue toward its
 * cap each CleanupDelay seconds. Initialize runs lazily and only once, from Start, Spawn or
 * InitializeQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace GarneLia
{
public sealed class RecycleQueue
{
	private Queue<ISpawnable> 			_Queue;
	private int 						_MaxObjects;
	
	public int 							Count => _Queue.Count;
	
	public RecycleQueue(int maxObjects = 10)
	{
		_Queue = new Queue<ISpawnable>();
		_MaxObjects = maxObjects;
	}
	
	public ISpawnable 					Dequeue()
	{
		return _Queue.Dequeue();
	}

	public void 						Enqueue(ISpawnable item)
	{
		_Queue.Enqueue(item);
	}

	public void OverrideMaxCount(int maxCount)
	{
		var prevMax = _MaxObjects;
		_MaxObjects = maxCount;
		// Lowering the cap trims at once; raising it changes nothing immediately.
		if(maxCount < prevMax)
		{
			Cleanup();
		}
	}
	
	public void Cleanup()
	{
		// A cap of zero or less means the queue is never trimmed.
		if(_MaxObjects <= 0 || _Queue.Count == 0) return;
		
		int counter = 0;
		// Each call destroys at most ten items, oldest first. Example: with a cap of 10 and 25
		// queued, one call leaves 15 and the next leaves 10.
		while(_Queue.Count > _MaxObjects && counter < 10)
		{
			counter++;
			var item = _Queue.Dequeue();
			var mono = item as MonoBehaviour;
			if(mono != null)
			{
				UnityEngine.Object.Destroy(mono.gameObject);
			}
		}
	}
}

public class Recycler : Singleton<Recycler>
{
	public float 							CleanupDelay = 10;
	public Transform						RecycleBin;
	public int 								DefaultMaxObjects = 10;
	
	private Dictionary<int, RecycleQueue> 	_Bin;
	private bool 							_Initialized = false;
	
	public Recycler() : this(true, true) { }
	public Recycler(bool persistent, bool automatic) : base(true, true)
	{
	}
	
	private void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		if(_Initialized) return;
		
		_Initialized = true;
		
		_Bin = new Dictionary<int, RecycleQueue>();
		
		if(RecycleBin == null)
		{
			RecycleBin = new GameObject("Bin").transform;
			RecycleBin.SetParent(gameObject.transform);
		}
		// Pooled objects parented under this inactive bin are inactive in the hierarchy until they
		// are spawned and reparented.
		RecycleBin.gameObject.SetActive(false);

		// A non-positive delay is reset to 10, so the cleanup loop always waits a positive
		// interval.
		if(CleanupDelay <= 0)
			CleanupDelay = 10;
		
		StartCoroutine(Cleanup());
	}

	public ISpawnable Spawn(GameObject prefab, Transform parent = null)
	{
		Initialize();
		var prefabSpawnable = prefab.GetComponent<ISpawnable>();
		// The key is the hash of the prefab's ISpawnable component type, or of GameObject if the
		// prefab has none. Recycle keys by the item's runtime type, so prefabs whose components
		// share a type share one queue.
		var key = (prefabSpawnable != null ? prefabSpawnable.GetType() : prefab.GetType()).GetHashCode();
		if(_Bin.ContainsKey(key) && _Bin[key].Count > 0)
		{
			var item = _Bin[key].Dequeue();
			// With a null parent the reused item moves to the scene root, keeping its world
			// position.
			item.GameObject.transform.SetParent(parent);
			item.OnSpawned();
			return item;
		}
		
		// A new instance gets the parent and OnSpawned as well, as a reused item does.
		var spawned = UnityEngine.Object.Instantiate(prefab, parent).GetComponent<ISpawnable>();
		if(spawned != null) spawned.OnSpawned();
		return spawned;
	}

	public void Recycle(ISpawnable item)
	{
		item.OnRecycled();
		var key = item.GetType().GetHashCode();
		if(!_Bin.ContainsKey(key))
		{
			_Bin.Add(key, new RecycleQueue(DefaultMaxObjects));
		}
		_Bin[key].Enqueue(item);
		
		var comp = item as MonoBehaviour;
		if(comp != null)
		{
			// The transform is reparented without keeping its world position.
			comp.gameObject.transform.SetParent(RecycleBin, false);
		}
	}
	
	public void InitializeQueue(MonoBehaviour prefab, int maxObjects = 10, int initializeCount = 0)
	{
		Initialize();
		// Keyed by the type of the MonoBehaviour passed in, which has to match the type Recycle
		// uses for that queue to be reused.
		var key = prefab.GetType().GetHashCode();
		var alreadyInitialized = 0;
		if(initializeCount < 0) initializeCount = 0;
		if(!_Bin.ContainsKey(key))
		{
			_Bin.Add(key, new RecycleQueue(maxObjects));
			for(int i=0; i<initializeCount; i++)
			{
				var item = (UnityEngine.Object.Instantiate(prefab)).GetComponent<ISpawnable>();
				if(item != null)
				{
					_Bin[key].Enqueue(item);

					var comp = item as MonoBehaviour;
					if(comp != null)
					{
						comp.gameObject.transform.SetParent(RecycleBin, false);
					}
				}
			}
			alreadyInitialized = _Bin[key].Count;
		}
		else
		{
			// For an existing queue, the new cap may trim it at once; the top-up below then fills
			// it back up to initializeCount.
			_Bin[key].OverrideMaxCount(maxObjects);
			alreadyInitialized = _Bin[key].Count;
		}
		
		//We still have to initialize more items
		if(initializeCount > alreadyInitialized)
		{
			// Tops up from the current count. Example: a queue holding 2 with initializeCount 5
			// gets 3 more instances.
			for(int i=alreadyInitialized; i<initializeCount; i++)
			{
				var item = (UnityEngine.Object.Instantiate(prefab)).GetComponent<ISpawnable>();

				if(item != null)
				{
					_Bin[key].Enqueue(item);
						
					var comp = item as MonoBehaviour;
					if(comp != null)
					{
						comp.gameObject.transform.SetParent(RecycleBin, false);
					}
				}
			}
		}
	}

	private IEnumerator 					Cleanup()
	{
		while(true)
		{
			yield return new WaitForSeconds(CleanupDelay);
			// Each pass runs RecycleQueue.Cleanup on every queue, so oversized queues shrink by up
			// to ten items per interval.
			foreach(var pair in _Bin)
			{
				pair.Value.Cleanup();
			}
		}
	}
}
}
