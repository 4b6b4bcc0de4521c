/*
 * Serializable holder of gold offers; the public list field is what gets serialized, while
 * IGoldProducts exposes it only as a sequence.
 */
using System;
using System.Collections.Generic;
using GameCore.Net.Rest;
using UnityEngine;

namespace GameCore.Data.ProfileModel {
	[Serializable]
	public class GoldProducts : IGoldProducts {
		public List<GoldProduct> Products = new List<GoldProduct>();

		public GoldProducts() {
			Products = new List<GoldProduct>();
		}

		IEnumerable<GoldProduct> IGoldProducts.Products => Products;
	}
}
