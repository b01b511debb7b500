/*
 * Names the kinds of hover hint, from None through Storage.
 */
using NaughtyAttributes;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.UI
{
	public enum HoverHintType
	{
		None,
		Simple,
		Stack,
		Mission,
		Solbevio,
		Recipe,
		Pack,
		House,
		Route,
		Storage
	}
}
