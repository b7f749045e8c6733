/*
 * Two first-in first-out pools. Get on an empty pool returns default (null for references) instead
 * of throwing, and Clear drops the queued items without touching them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool<T> {
    private Queue<T> pool = new Queue<T>();

    public void Add(T item) {
        pool.Enqueue(item);
    }

    public T Get() {
        if(pool.Count == 0) {
            return default(T);
        }
        return pool.Dequeue();
    }

    public void Clear() {
        pool = new Queue<T>();
    }
}

public sealed class GameObjectPool {
    Queue<GameObject> pool = new Queue<GameObject>();
    GameObject current;

    /// <summary>
    /// Pooled objects stay inactive until Get hands one out and reactivates it.
    /// </summary>
    public void Add(GameObject item) {
        pool.Enqueue(item);
        item.SetActive(false);
    }

    public GameObject Get() {
        if(pool.Count == 0) {
            return null;
        }
        current = pool.Dequeue();
        current.SetActive(true);
        return current;
    }

    public void Clear() {
        pool = new Queue<GameObject>();
    }
}
