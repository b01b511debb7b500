using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;
using I2.Loc;
using Steamworks;

namespace Solbevio.Utilities
{
	[CreateAssetMenu(fileName = "InputMatcherConfig", menuName = "Utilites/Input Matcher Config", order = 0)]
	public class InputSpriteMatcherConfig : ScriptableObject
	{
		[SerializeField] private RuntimePlatform m_fallbackKeyboardPlatform;
		[SerializeField] private RuntimePlatform m_fallbackGamepadPlatform;
		[SerializeField] private InputPlatform[] m_platformList = default;
		/// <summary>
		/// Shows the last detected platform in the inspector; it is rewritten on every lookup.
		/// </summary>
		[SerializeField][ReadOnly] private RuntimePlatform l_platform;

		#region Toggle Sprites
		/// <summary>
		/// Replaces &lt;INPUT&gt; tags from the end of the text with glyph text, so with equal
		/// counts the first tag gets p_inputs[0]. With fewer tags, the last inputs fill them and
		/// the leading inputs go unused; with more tags, the leading tags stay as they are.
		/// </summary>
		public void CheckAndSetupTextWithInputs(InputActionReference[] p_inputs, ref string p_text)
		{
			if (p_inputs == null || string.IsNullOrEmpty(p_text) || string.IsNullOrEmpty(l_tagInput)) { return; }

			if (p_inputs.Length > 0)
			{
				if (p_text.Contains(l_tagInput))
				{
					for (int i = p_inputs.Length - 1; i >= 0; i--)
					{
						int indexIp = p_text.LastIndexOf(l_tagInput);
						if (indexIp >= 0)
						{
							p_text = p_text.Remove(indexIp, l_tagInput.Length);
							// Gamepad glyphs are used only while the input mode is GAMEPAD;
							// otherwise the keyboard entry is looked up.
							p_text = p_text.Insert(indexIp, GetSpriteAndNameInputForText(p_inputs[i], InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD));
						}
					}
				}
			}
		}
		#endregion Toggle Sprites

		#region Get Sprite
		/// <summary>
		/// Builds TextMesh Pro rich text: for each sprite, an optional localized name and a space,
		/// then &lt;sprite name=ID&gt; and blendChar. Sprites A and B with blendChar "/" and ""
		/// give &lt;sprite name=A&gt;/&lt;sprite name=B&gt;. Returns an empty string when no
		/// platform or action matches.
		/// </summary>
		public string GetSpriteAndNameInputForText(InputActionReference p_input, bool p_gamepad = true)
		{
			// The builder is a shared field, so it is cleared first to keep earlier output out.
			l_tempString.Clear();

			// Find platform contained in list
			int index = SelectPlatform(p_gamepad);

			if (index >= 0)
			{
				// loop each inputs in platform
				for (int i = 0; i < m_platformList[index].inputs.Length; i++)
				{
					// Check if this is the requested input
					if (m_platformList[index].inputs[i].input == p_input)
					{
						// we can have 1 or more sprite per input, loop per this sprite or sprite array
						for (int j = 0; j < m_platformList[index].inputs[i].inputSpritesArray.Length; j++)
						{

							// Check if the input name needs localization
							if (m_platformList[index].inputs[i].inputSpritesArray[j].needLocalization)
							{
								l_tempString.Append(m_platformList[index].inputs[i].inputSpritesArray[j].inputeNameLoc);
								l_tempString.Append(" ");
							}
							// append the sprite tag and its blend character
							l_tempString.AppendFormat("<sprite name={0}>", m_platformList[index].inputs[i].inputSpritesArray[j].textSpriteID);
							l_tempString.Append(m_platformList[index].inputs[i].inputSpritesArray[j].blendChar);
						}
						// Only the first entry matching the action is used.
						break;
					}
				}
			}

			// return name + sprite string for textmesh pro
			return l_tempString.ToString();
		}

		/// <summary>
		/// Returns the first sprite of the first matching entry, or null when nothing matches.
		/// </summary>
		public Sprite GetSpriteInput(InputActionReference p_input, bool p_gamepad = true)
		{
			// Find platform contained in list
			int index = SelectPlatform(p_gamepad);

			if (index >= 0)
			{
				// loop each inputs in platform
				for (int i = 0; i < m_platformList[index].inputs.Length; i++)
				{
					// Check if this is the requested input
					if (m_platformList[index].inputs[i].input == p_input)
					{
						// we can have 1 or more sprite per input
						for (int j = 0; j < m_platformList[index].inputs[i].inputSpritesArray.Length; j++)
						{
							return m_platformList[index].inputs[i].inputSpritesArray[j].sprite;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first two sprites, or the first and null when only one is defined; returns
		/// (null, null) when no platform or action matches.
		/// </summary>
		public (Sprite?, Sprite?) GetTwoSpriteInput(InputActionReference p_input, bool p_gamepad = true)
		{
			// Find platform contained in list
			int index = SelectPlatform(p_gamepad);

			if (index >= 0)
			{
				// loop each inputs in platform
				for (int i = 0; i < m_platformList[index].inputs.Length; i++)
				{
					// Check if this is the requested input
					if (m_platformList[index].inputs[i].input == p_input)
					{
						if (m_platformList[index].inputs[i].inputSpritesArray.Length > 1)
						{
							return (m_platformList[index].inputs[i].inputSpritesArray[0].sprite, m_platformList[index].inputs[i].inputSpritesArray[1].sprite);
						}
						else
						{
							return (m_platformList[index].inputs[i].inputSpritesArray[0].sprite, null);
						}
					}
				}
			}

			return (null, null);
		}

		#endregion Get Sprite


		#region Gestion Platform
		/// <summary>
		/// False whenever Steam isn't initialised, so no Steamworks call is made without it.
		/// </summary>
		public bool IsRunningOnSteamDeck()
		{
			return SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck();
		}

		/// <summary>
		/// Returns an index into m_platformList, or int.MinValue when nothing matches, which
		/// callers treat as not found through index &gt;= 0. An exact platform match stops the
		/// search; otherwise the last entry matching either fallback platform wins. Gamepad must
		/// equal p_gamepad in every case.
		/// </summary>
		int SelectPlatform(bool p_gamepad = true)
		{
			int index = int.MinValue;
			// Find platform contained in list

			// base platform selected
			l_platform = Application.platform;

			//check if is steamdeck
			if (IsRunningOnSteamDeck())
			{
				// Steam Deck is mapped to LinuxServer, so config entries for the Deck must use
				// that platform value.
				l_platform = RuntimePlatform.LinuxServer;
			}
			// if no steamdeck check if is gamepad controler extension
			else if (Gamepad.current is XInputController)
			{
				// The controller type picks the platform slot (XInput to XboxOne, DualShock to
				// PS5, Switch Pro to Switch), even when p_gamepad is false.
				l_platform = RuntimePlatform.XboxOne;
			}
			// if no steamdeck or xbox check if is gamepad controler extension
			else if (Gamepad.current is DualShockGamepad)
			{
				l_platform = RuntimePlatform.PS5;
			}
			// if no steamdeck or xbox or ps5 check if is gamepad controler extension
			else if (Gamepad.current is SwitchProControllerHID)
			{
				l_platform = RuntimePlatform.Switch;
			}

			// Loop per platform to match existing palteform in config
			for (int i = 0; i < m_platformList.Length; i++)
			{
				RuntimePlatform currentGamePlatform = m_platformList[i].platform;

				if (currentGamePlatform == l_platform && m_platformList[i].gamepad == p_gamepad)
				{
					index = i;
					break;
				}
				// Fallback
				else if (currentGamePlatform == m_fallbackKeyboardPlatform && m_platformList[i].gamepad == p_gamepad)
				{
					index = i;
				}
				//Second loop fallback
				else if (currentGamePlatform == m_fallbackGamepadPlatform && m_platformList[i].gamepad == p_gamepad)
				{
					index = i;
				}
			}
			
			return index;
		}
		#endregion Gestion Platform

		private string l_tagInput = "<INPUT>";
		private System.Text.StringBuilder l_tempString = new System.Text.StringBuilder();


		#region Serializable Class
		[System.Serializable]
		public struct InputPlatform
		{
			public RuntimePlatform platform;
			public bool gamepad;
			public InputSpritesPlatform[] inputs;

		}

		[System.Serializable]
		public struct InputSprites
		{
			public Sprite sprite;
			/// <summary>
			/// Sprite name that TextMesh Pro looks up through the &lt;sprite name=...&gt; tag.
			/// </summary>
			public string textSpriteID;

			public bool needLocalization;
			/// <summary>
			/// Shown in the inspector only when needLocalization is set; AllowNesting lets the
			/// attribute work inside this nested struct.
			/// </summary>
			[ShowIf("needLocalization"), AllowNesting] public LocalizedString inputeNameLoc;

			/// <summary>
			/// Text appended right after this sprite's tag; it may be empty.
			/// </summary>
			public string blendChar;
		}

		[System.Serializable]
		public struct InputSpritesPlatform
		{
			public InputActionReference input;
			public InputSprites[] inputSpritesArray;
		}
		#endregion
	}
}
