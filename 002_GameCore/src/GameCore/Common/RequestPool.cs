/*
 * Keeps one component per type on this object, keyed by the type's full name.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;


namespace GameCore.Common
{
	public class RequestPool : MonoBehaviour
	{
		Dictionary<string, MonoBehaviour> request_pool = new Dictionary<string, MonoBehaviour>();
		
		public T GetRequest<T>() where T: MonoBehaviour
		{
			if(request_pool != null)
			{
				string t_name = typeof(T).FullName;
				if(request_pool.ContainsKey(t_name))
					return request_pool[t_name] as T;

				// The first request for a type adds the component here; later requests return that
				// same instance.
				var t_component = gameObject.AddComponent<T>();
				request_pool.Add(t_name, t_component);
				return t_component;
			}
			return null;
		}

	}

}
