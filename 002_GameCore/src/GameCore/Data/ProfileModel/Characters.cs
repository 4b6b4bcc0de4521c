/*
 * Keeps the profile's characters keyed by int, plus the selected character, survivor and maniac
 * ids as cells, and builds cells on demand that map each id to its character. The id cells are
 * [NonSerialized], so only the survivor and maniac ids are persisted, copied through two plain int
 * fields around the base save and load hooks. Server state arrives through OnSync, which updates,
 * replaces or adds entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using GameCore.Net.Rest;
using UnityEngine;

namespace GameCore.Data.ProfileModel {
	[Serializable]
	public class Characters : DictionaryBase<Characters, Character, ICharacter>, ICharacters {
		/// <summary>
		/// PrepareBeforeSaving does not copy this id, unlike the survivor and maniac ids.
		/// </summary>
		[NonSerialized] public readonly Cell<int> SelectedCharacterId = new Cell<int>(1);
		[NonSerialized] public readonly Cell<int> SelectedSurvivorId = new Cell<int>(1);
		[NonSerialized] public readonly Cell<int> SelectedManiacId = new Cell<int>(101);
		/// <summary>
		/// These mirror the two [NonSerialized] id cells and are written only by
		/// PrepareBeforeSaving.
		/// </summary>
		[SerializeField] private int s_selectedManiac;
		[SerializeField] private int s_selectedSurvivor;
		private ICell<ICharacter> _selectedCharacter;
		private ICell<ICharacter> _selectedSurvivor;
		private ICell<ICharacter> _selectedManiac;

		public ICollection<int> UnlockedCharacters => Elements.Keys;

		/// <summary>
		/// False when there are no elements; a character counts only if its Role is Maniac and its
		/// Unlocked cell is true.
		/// </summary>
		public bool HasUnlockedManiac => Elements.Any(ch => ch.Value.Role == Role.Maniac && ch.Value.Unlocked.value);

		/// <summary>
		/// Each mapped cell is built on first read and cached, so every caller shares one cell that
		/// follows its id cell. This one searches by Character.Id with GetFirstMatch, while the
		/// survivor and maniac cells pass the id to Get as a key.
		/// </summary>
		public ICell<ICharacter> SelectedCharacter =>
		_selectedCharacter ?? (_selectedCharacter = SelectedCharacterId.Map(id => GetFirstMatch(c => c.Id == id)));
		public ICell<ICharacter> SelectedSurvivor =>
		_selectedSurvivor ?? (_selectedSurvivor = SelectedSurvivorId.Map<int, ICharacter>(Get));
		public ICell<ICharacter> SelectedManiac =>
		_selectedManiac ?? (_selectedManiac = SelectedManiacId.Map<int, ICharacter>(Get));

		public override void PrepareAfterLoading() {
			base.PrepareAfterLoading();
			// Here the fields are read after the base step, while PrepareBeforeSaving writes them
			// before it.
			SelectedSurvivorId.value = s_selectedSurvivor;
			SelectedManiacId.value = s_selectedManiac;
		}

		public override void PrepareBeforeSaving() {
			s_selectedSurvivor = SelectedSurvivorId.value;
			s_selectedManiac = SelectedManiacId.value;
			base.PrepareBeforeSaving();
		}

		protected override void OnNewItemFromGet(Character item) {
			base.OnNewItemFromGet(item);
			// The lookup uses the item's Id, so that id must exist in
			// Profile.Inst.value.Config.Characters.
			item.Config = Profile.Inst.value.Config.Characters[item.Id];
		}

		public void OnSync(MapField<int, StateCharacter> characters) {
			foreach (var c in characters) {
				// Keys missing from the incoming map are never removed. For key 3: a stored
				// Character with the same Id syncs in place and keeps its object; one with a
				// different Id is replaced by a new Character; a missing key gets a new entry.
				if (Elements.ContainsKey(c.Key)) {
					if (Elements[c.Key].Id == c.Value.Id) {
						Elements[c.Key].OnSync(c.Value);
					}
					else {
						Elements[c.Key] = new Character(c.Key, c.Value);
					}
				}
				else {
					Elements.Add(c.Key, new Character(c.Key, c.Value));
				}
			}
		}

		public void SelectCharacter(int id) {
			SelectedCharacterId.value = id;
		}

		public void SelectCharacter(ICharacter @char) {
			SelectedCharacterId.value = @char.Id;
		}

		public void SelectManiac(int id) {
			SelectedManiacId.value = id;
		}

		public void SelectManiac(ICharacter @char) {
			SelectedManiacId.value = @char.Id;
		}

		public void SelectSurvivor(int id) {
			SelectedSurvivorId.value = id;
		}

		public void SelectSurvivor(ICharacter @char) {
			SelectedSurvivorId.value = @char.Id;
		}
	}
}
