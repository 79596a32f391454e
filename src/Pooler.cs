/*
 * Reuses effect GameObjects per prefab. The single Pooler keeps a list of Pools, each owning a
 * container object, the objects it created and a list of those ready for reuse. The CreateEffect
 * overloads get an object through GetObject, place it and pass it a lifetime. GetObject takes a
 * free object from any pool for that prefab and otherwise starts a new pool. A coroutine ticks
 * every object's timer each 0.3 s of real time and drops pools whose container has been destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pooler : MonoBehaviour
{
	private static Pooler instance;

    public static Pooler Instance {
		get {
			return instance;
		}
	}

	public int DefaultMaxSize = 20;

	private List<Pool> pools = new List<Pool>();
	//interval проверки
	private float update_cooldown = 0.3f;
    void Awake()
    {
        if(instance == null)
        {
			instance = this;    
		}
		else
		{
			// A second Pooler removes only its own component, leaving Instance on the first.
			Destroy(this);
		}
    }

	void OnEnable()
    {
		StartCoroutine(TimersControl());
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}

	IEnumerator TimersControl()
    {
		while (true)
		{
			// A real-time wait keeps the ticks going when Time.timeScale is 0; each tick passes
			// the same 0.3 to CheckTimer.
			yield return new WaitForSecondsRealtime(update_cooldown);
			foreach (Pool pool in pools)
			{
				foreach (PoolingObject poolObject in pool.objects)
				{
					if (poolObject != null)
					{
						poolObject.CheckTimer(update_cooldown);
					}
				}
			}
			yield return new WaitForEndOfFrame();
			CheckEmptyPools();
		}
	}

	void CheckEmptyPools()
	{
		List<Pool> emptyPool = new List<Pool>();
		for (int i = 0; i < pools.Count; i++)
		{
			// Pruned first, so destroyed objects leave even the pools that survive.
			pools[i].ClearNullReferences();
			if (pools[i].poolContainer == null)
			{
				emptyPool.Add(pools[i]);
			}
		}
		for (int i = 0; i < emptyPool.Count; i++)
		{
			pools.Remove(emptyPool[i]);
		}
	}
	//Возвращает и создаёт пооллинг объект
	public PoolingObject GetObject(GameObject prefab)
	{
		PoolingObject obj = FreePoolsObject(prefab);
		if (obj == null)
		{
			// Also reached when a pool for the prefab exists but is full, so one prefab can own
			// several pools of DefaultMaxSize each and its total is not capped.
			Pool pool = new Pool(prefab, DefaultMaxSize);
			pools.Add(pool);
			return pool.GetFreeObject(prefab);
		}
		return obj;
	}

	//добавляет в пулл объект как ссылочный, объект придётся удалить извне
	internal void InitializePool(GameObject prefab)
	{
		foreach (Pool pool in pools)
		{
			if (pool.poolContainer != null)
			{
				if (pool.originalRefPrefab == prefab)
				{
					pool.FullGenerate(prefab);
					return;
				}
			}
		}
		Pool p = new Pool(prefab, DefaultMaxSize);
		p.FullGenerate(prefab);
		pools.Add(p);
	}

	public GameObject CreateEffect(GameObject prefab, Vector3 _position, Transform _parent = null, float _lifetime = 2)
	{
		if (prefab == null)
		{
			return null;
		}

		var obj = GetObject(prefab);

		// The parent is set before the position, so the given world position holds under the new
		// parent.
		obj.gameObject.transform.SetParent(_parent);
        obj.gameObject.transform.position = _position;

		obj.OffByTimerEffect(_lifetime);
		
		return obj.gameObject;
    }

	public GameObject CreateEffect(GameObject prefab, Vector3 _position, Quaternion _rotation, float _lifetime = 2, Transform _parent = null)
    {
        if (prefab == null)
        {
            return null;
        }

        var obj = GetObject(prefab);

		obj.gameObject.transform.SetParent(_parent);
		obj.gameObject.transform.position = _position;
		obj.gameObject.transform.rotation = _rotation;

		obj.OffByTimerEffect(_lifetime);

        return obj.gameObject;
    }

	public GameObject CreateEffect(GameObject prefab, float _lifetime = 2, Transform _parent = null)
	{
		if (prefab == null)
		{
			return null;
		}

		var obj = GetObject(prefab);

		obj.gameObject.transform.SetParent(_parent);

		obj.OffByTimerEffect(_lifetime);

		return obj.gameObject;
	}

	public GameObject CreateEffect(GameObject prefab, Vector3 pos, float _lifetime = 2)
	{
		if (prefab == null)
		{
			return null;
		}

		var obj = GetObject(prefab);

		// Detached to the scene root on each call, since a reused object may still sit under its
		// pool container.
		obj.gameObject.transform.SetParent(null);
		obj.gameObject.transform.position = pos;

		obj.OffByTimerEffect(_lifetime);

		return obj.gameObject;
	}

	public GameObject CreateEffectLocal(GameObject prefab, Transform _parent, float _lifetime = 2)
	{
		if (prefab == null)
		{
			return null;
		}

		var obj = GetObject(prefab);

		obj.gameObject.transform.SetParent(_parent);
		// Zeroed locally so the effect sits at the parent's origin and orientation.
		obj.gameObject.transform.localPosition = Vector3.zero;
		obj.gameObject.transform.localEulerAngles = Vector3.zero;

		obj.OffByTimerEffect(_lifetime);

		return obj.gameObject;
	}

	//получение эффекта из пулла
	PoolingObject FreePoolsObject(GameObject prefab)
	{
		foreach (Pool pool in pools)
		{
			// A destroyed container compares equal to null under Unity's rules, so pools that lost
			// their container are skipped.
			if (pool.poolContainer != null)
			{
				if (pool.originalRefPrefab == prefab)
				{
					PoolingObject obj = pool.GetFreeObject(prefab);
					if (obj != null)
					{
						return obj;
					}
				}
			}
		}
		return null;
	}

	public class Pool
	{
		public GameObject originalRefPrefab;
		public GameObject poolContainer;
		public int MaxSize = 10;
		public HashSet<PoolingObject> objects = new HashSet<PoolingObject>();
		public List<PoolingObject> FreedObject = new List<PoolingObject>();
		public Pool(GameObject prefab, int _MaxSize)
		{
			originalRefPrefab = prefab;
			MaxSize = _MaxSize;
			// Each pool creates its own container, named from the prefab and its instance id, to
			// parent its objects.
			poolContainer = new GameObject();
			poolContainer.name = "Pool_" + originalRefPrefab.name + "_" + originalRefPrefab.GetInstanceID();
		}
		public void ClearNullReferences()
		{
			// Nulls are gathered first because a HashSet cannot change during foreach; the
			// free-list loop steps back after each RemoveAt so the next entry is not skipped.
			List<PoolingObject> nullObj = new List<PoolingObject>();
			foreach (PoolingObject poolObject in objects)
			{
				if (poolObject == null)
				{
					nullObj.Add(poolObject);
				}
			}
			for(int i = 0; i < FreedObject.Count; i++)
            {
				if(FreedObject[i] == null)
                {
					FreedObject.RemoveAt(i);
					i--;
                }
            }

			for (int i = 0; i < nullObj.Count; i++)
			{
				objects.Remove(nullObj[i]);
			}
		}
		public void ClearPool()
		{
			foreach (PoolingObject poolObject in objects)
			{
				if (poolObject != null)
				{
					GameObject.Destroy(poolObject.gameObject);
				}
			}
			FreedObject.Clear();
			objects.Clear();

		}
		public void FullGenerate(GameObject prefab)
		{
			if(originalRefPrefab != prefab)
            {
				originalRefPrefab = prefab;
            }
			// Calls PreGenerateObject MaxSize times, but creation stops once objects reaches
			// MaxSize: with MaxSize 20 and 5 existing, 15 are made and 5 calls return null.
			for (int i = 0; i < MaxSize; i++)
			{
				PreGenerateObject(prefab);
			}
		}
		PoolingObject PreGenerateObject(GameObject prefab)
		{
			if(objects.Count == MaxSize)
            {
                return null;
            }
			GameObject addedObject = GameObject.Instantiate(prefab);

			// Pre-made objects stay inactive and go on the free list.
			addedObject.SetActive(false);

			addedObject.transform.SetParent(poolContainer.transform);
			addedObject.transform.localScale = prefab.transform.localScale;

			PoolingObject pObject = addedObject.AddComponent<PoolingObject>();
			pObject.free = true;
			pObject.MyPool = this;
			pObject.poolParent = poolContainer.transform;

			objects.Add(pObject);
			FreedObject.Add(pObject);

			return pObject;
		}
		PoolingObject GenerateObject(GameObject prefab)
		{
			if (objects.Count == MaxSize)
			{
				return null;
			}
			// Made on demand for immediate use, so it is left active and not put on the free list.
			GameObject addedObject = GameObject.Instantiate(prefab);

			addedObject.transform.SetParent(poolContainer.transform);
			addedObject.transform.localScale = prefab.transform.localScale;

			PoolingObject pObject = addedObject.AddComponent<PoolingObject>();
			pObject.free = false;
			pObject.MyPool = this;
			pObject.poolParent = poolContainer.transform;

			objects.Add(pObject);

			return pObject;
		}
		public PoolingObject GetFreeObject(GameObject prefab)
		{
			// Refuses a request for any prefab other than the one this pool was built for.
			if(originalRefPrefab != prefab)
            {
				return null;
            }

			if (FreedObject.Count > 0)
			{
				// Takes the first live free object; destroyed entries are skipped here but only
				// removed later by ClearNullReferences.
				for (int i = 0; i < FreedObject.Count; i++)
				{
					PoolingObject pObject = FreedObject[i];
					if (pObject != null)
					{
						pObject.gameObject.SetActive(true);
						pObject.free = false;
						FreedObject.RemoveAt(i);
						return pObject;
					}
				}
			}
            // With no free object, makes a new one, or returns null when the pool already holds
            // MaxSize.
            var obj = GenerateObject(prefab);
            if (obj == null)
            {
                return null;
            }
            obj.free = false;
            obj.gameObject.SetActive(true);
            return obj;
		}
	}
}
