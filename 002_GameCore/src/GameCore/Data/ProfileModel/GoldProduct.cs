/*
 * Immutable record of one gold purchase offer: its id, gold amount, bonus, price and currency are
 * set once by the constructor and only read afterwards. The private fields carry [SerializeField],
 * so serialization keeps them even though they have no setters.
 */
using System;
using GameCore.Net.Rest;
using UnityEngine;


namespace GameCore.Data.ProfileModel {
	[Serializable]
	public class GoldProduct {
		[SerializeField] private string _id;
		[SerializeField] private int _gold;
		[SerializeField] private int _bonus;
		[SerializeField] private float _price;
		[SerializeField] private Currency _currency;

		public GoldProduct(string id, int gold, int bonus, float price, Currency currency) {
			_id = id;
			_gold = gold;
			_bonus = bonus;
			_price = price;
			_currency = currency;
		}

		public string Id {
			get { return _id; }
		}

		public int Gold {
			get { return _gold; }
		}

		public int Bonus {
			get { return _bonus; }
		}

		public float Price {
			get { return _price; }
		}

		public Currency Currency {
			get { return _currency; }
		}
	}
}
