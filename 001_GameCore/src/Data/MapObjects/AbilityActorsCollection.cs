/*
 * Keeps AbilityActors entries keyed by character property, looks them up by property, and disposes
 * them all together.
 */
using System;
using System.Collections.Generic;

namespace GameCore.Data.MapObjects
{
	public class AbilityActorsCollection : IDisposable
    {
		/// <summary>
		/// Pairs a property with its actors; the property is copied out at the time of adding.
		/// </summary>
		class Map
		{
			public CharacterPropertyEnum Property;
			public AbilityActors AbilityActors;
		}

		public AbilityActors AddAbilityActors(AbilityActors abilityActors)
		{
		    // Duplicates are not rejected; the instance is returned so it can be used inline.
		    _maps.Add(new Map() {Property = abilityActors.Property, AbilityActors = abilityActors});
			return abilityActors;
		}

		public AbilityActors GetAbilityActors(CharacterPropertyEnum property)
		{
			// Linear scan in insertion order, so for a duplicate property the earliest entry wins,
			// and null means none was added.
			for (int i = 0, cnt = _maps.Count; i < cnt; i++) {
				if (_maps[i].Property == property)
					return _maps[i].AbilityActors;
			}
			return null;
		}

	    public bool Disposed { get; private set; }

	    private List<Map> _maps = new List<Map>();

		public virtual void Dispose()
		{
            // Repeated calls do nothing. After disposal the list is null, so adding or looking up
            // throws.
            if (Disposed) return;
            Disposed = true;

            for (int i = 0, cnt = _maps.Count; i < cnt; i++)
			{
				_maps[i].AbilityActors.Dispose();
				_maps[i].AbilityActors = null;
			}
			_maps.Clear();
			_maps = null;
		}
	}
}
