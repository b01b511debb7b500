/*
 * Identifies the three stores and the sell screen, with NONE first.
 */
using Solbevio.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
	public enum StoreID
	{
		NONE,
		STORE_1,
		STORE_2,
		STORE_3,
		SELL
	}
}
