/*
 * ScriptableObject list of attachment entries, each with an id, description, icon, prefab,
 * attachment type and scope size. Each lookup scans linearly and returns the first entry whose id
 * matches, or null when none does. So with duplicate ids, the later entries are never returned.
 */
using UnityEngine;
using System;

public class AttachmentDatabase : ScriptableObject
{
	public AD_Object[] objects;
	public GameObject GetPrefab(int id)
	{
		for(int i = 0; i < objects.Length; i++)
		{
			if(objects[i].id == id)
			{
				return objects[i].prefab;
			}
		}
		return null;
	}
	public AD_Object GetEquipment(int id)
	{
		for(int i = 0; i < objects.Length; i++)
		{
			if(objects[i].id == id)
			{
				return objects[i];
			}
		}
		return null;
	}
	public Sprite GetIcon(int id)
	{
		for(int i = 0; i < objects.Length; i++)
		{
			if(objects[i].id == id)
			{
				return objects[i].icon;
			}
		}
		return null;
	}
	public enum AttachmentType
	{
		Sight,
		Barrel,
		Modification
	}
	public enum ScopeSize
	{
		None,
		Small,
		Medium, 
		Large
	}
	[Serializable]
	public class AD_Object
	{
		public string name;
		[Readonly]
		public int id;
		public string description;
		public Sprite icon;
		public GameObject prefab;
		public AttachmentType type;
		public ScopeSize scopeSize;
	}
}
