/*
 * Keeps an ordered list of identifier/resource pairs and finds them by linear search. Adding
 * allows duplicates; removal and lookup act on the first match only. Identifiers are compared with
 * Equals. Resources are compared with Equals in RemoveResource and by reference in FindResource.
 * ClearAndDispose disposes every resource that implements IDisposable before emptying the list.
 */
using System;
using System.Collections;

namespace Cavemen.Engine
{
	public class ResourceManager
	{
		public ArrayList ResourceListRef
		{
			get {return resourceList;}
		}


		private ArrayList resourceList = null;



		public ResourceManager()
		{
			resourceList = new ArrayList();
		}

		public ResourceManager(int capacity)
		{
			resourceList = new ArrayList(capacity);
		}



		public void AddResource(string identifier, object resource)
		{
			resourceList.Add(new Pair(identifier,resource));
		}

		public void RemoveResource(string identifier)
		{
			Pair searchPair = null;
			Pair temp = null;

			for(int i = 0; i < resourceList.Count; i++)
			{
				temp = (Pair)resourceList[i];
				if(temp.identifier.Equals(identifier))
				{
					searchPair = temp;
					break;
				}
			}

			if(searchPair != null)
			{
				// Pair does not override Equals, so Remove deletes exactly the pair found above.
				resourceList.Remove(searchPair);
			}
		}

		public void RemoveResource(object resource)
		{
			Pair searchPair = null;
			Pair temp = null;

			for(int i = 0; i < resourceList.Count; i++)
			{
				temp = (Pair)resourceList[i];
				if(temp.resource.Equals(resource))
				{
					searchPair = temp;
					break;
				}
			}

			if(searchPair != null)
			{
				resourceList.Remove(searchPair);
			}
		}

		public void Clear()
		{
			resourceList.Clear();
		}

		public void ClearAndDispose()
		{
			for(int i = 0; i < resourceList.Count; i++)
			{
				IDisposable res = ((Pair)resourceList[i]).resource as IDisposable;

				if(res != null)
				{
					res.Dispose();
				}
			}

			resourceList.Clear();
		}

		/// <summary>
		/// Returns null both when no pair matches and when the matching pair holds a null resource.
		/// </summary>
		public object FindResource(string identifier)
		{
			Pair searchPair = null;
			Pair temp = null;

			for(int i = 0; i < resourceList.Count; i++)
			{
				temp = (Pair)resourceList[i];
				if(temp.identifier.Equals(identifier))
				{
					searchPair = temp;
					break;
				}
			}

			if(searchPair != null)
			{
				return searchPair.resource;
			}

			return null;
		}

		/// <summary>
		/// Unlike RemoveResource(object), this compares by reference, so an equal but distinct
		/// object is not found.
		/// </summary>
		public bool FindResource(object resource)
		{
			Pair searchPair = null;
			Pair temp = null;

			for(int i = 0; i < resourceList.Count; i++)
			{
				temp = (Pair)resourceList[i];
				if(temp.resource == resource)
				{
					searchPair = temp;
					break;
				}
			}

			if(searchPair != null)
			{
				return true;
			}

			return false;
		}


		private class Pair
		{
			public string identifier;
			public object resource;

			public Pair(string identifier, object resource)
			{
				this.identifier = identifier;
				this.resource = resource;
			}
		}
	}
}
