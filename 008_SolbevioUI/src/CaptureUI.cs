/*
 * Plays the capture presentation for a card. Input is locked, the card glides to the camera
 * centre, a caption and an appear animation play, and the player must click to continue. After the
 * window leaves, the capture is recorded in the Stackpedia, which opens when the capture is new,
 * and UI navigation is refreshed. Show sets up the input and raycast state, and the ShowEvolution
 * coroutine drives the timed sequence.
 */
namespace Solbevio.UI
{
	using Audio;
	using GameMechanics;
	using InputSystem;
	using SO;
	using Solbevio.Cards;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Events;
	using Utilities;
	using System.Collections;

	public class CaptureUI : FocusEventUI
	{
		[SerializeField] private TextMeshProUGUI m_capturedText;
		[SerializeField] private UIAnimationBehaviour m_appeaerAnim;
		[SerializeField] private HoverHintManager m_staticHint;

		public HoverHintManager StaticHint => m_staticHint;

		[SerializeField] private AnimationCurve m_moveCardAnimCurve;

		Vector3 l_initialPosition;
		Vector3 l_finalPosition;

		/// <summary>
		/// Cleared by ClickedToContinue; the coroutine resets it to true before each sequence so an
		/// earlier click cannot skip the next one.
		/// </summary>
		bool l_waitInput = true;
		public void Show(Transform p_target, CardDataConfig p_solbevio, CardRarity p_rarity, bool p_capturedOnly, System.Action p_onStart = null, System.Action p_onEnd = null)
		{
			InputManager.DisableKeyboardCommands();
			InputManager.DisableMouseCommands();

			IsActive = true;

			CanvasGroup.blocksRaycasts = true;
			CanvasGroup.interactable = true;

			HoverPopupTarget.ForceHide();

			StartCoroutine(ShowEvolution(p_onStart, p_onEnd, p_target, p_solbevio, p_rarity, p_capturedOnly));
		}

		private IEnumerator ShowEvolution(System.Action p_onStart, System.Action p_onEnd, Transform p_target, CardDataConfig p_solbevio, CardRarity p_rarity, bool p_capturedOnly)
		{
			float l_time = 0;
			// A 0.7-second delay comes before p_onStart and any visible change.
			while (l_time < 0.7f)
			{
				yield return null;
				l_time += Time.deltaTime;
			}
			p_onStart?.Invoke();

			l_waitInput = true;
			m_capturedText.gameObject.SetActive(true);
			m_capturedText.text = string.Format(m_screenText, p_solbevio.NewCardName);

			l_finalPosition = Camera.main.transform.position;
			// Keeps the card's own z so only x and y move toward the camera centre; the move is
			// skipped when the card is already within 0.1 units.
			l_finalPosition.z = p_target.position.z;
			l_initialPosition = p_target.position;

			if (Vector3.Distance(l_initialPosition, l_finalPosition) > 0.1f)
			{
				l_time = 0;
				while (l_time < 0.5f)
				{
					p_target.position = Vector3.Lerp(l_initialPosition, l_finalPosition, m_moveCardAnimCurve.Evaluate(l_time / 0.5f));
					yield return null;
					l_time += Time.deltaTime;
				}
			}

			yield return m_appeaerAnim.PlayAnimations(UIAnimationType.ENTRY, null);
			Singleton<AudioManager>.Instance.Play(p_solbevio.SolbevioSound, p_target.position, false);

			l_time = 0;
			// The click listener is attached only after this 3-second hold, so clicks during the
			// animation are ignored.
			while (l_time < 3.0f)
			{
				yield return null;
				l_time += Time.deltaTime;
			}

			m_continueHintTMP?.gameObject.SetActive(true);

			InputManager.EnableSpecialInputs();
			InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(ClickedToContinue);
			while (l_waitInput)
			{
				yield return null;
			}
			StaticHint.HideWindow();
			InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(ClickedToContinue);
			InputManager.DisableSpecialInputs();

			yield return m_appeaerAnim.PlayAnimations(UIAnimationType.LEAVE, null);

			IsActive = false;
			p_onEnd?.Invoke();

			CanvasGroup.blocksRaycasts = false;
			CanvasGroup.interactable = false;

			// If GetStackpediaEntry returns null, the type pattern fails and the else branch only
			// updates the rarity. An entry not yet captured is recorded, and the coroutine waits
			// until the Stackpedia is closed.
			if (Singleton<UIManager>.Instance.Stackpedia.GetStackpediaEntry(p_solbevio as BattleCardDataConfig) is StackpediaEntry entry_ && !entry_.hasBeenCaptured)
			{
				Singleton<UIManager>.Instance.Stackpedia.CapturedSolbevio(p_solbevio as BattleCardDataConfig, p_rarity, p_capturedOnly);
				Singleton<UIManager>.Instance.OpenStackpedia(true, true);
				Singleton<UIManager>.Instance.Stackpedia.GoToPageByEntry(p_solbevio as BattleCardDataConfig);
				while (Stackpedia.Open)
				{
					yield return null;
				}
			}
			else
			{
				Singleton<UIManager>.Instance.Stackpedia.SetCapturedSolbevioRarity(p_solbevio as BattleCardDataConfig, p_rarity);
			}
			// This onEnd is the inherited field, separate from p_onEnd invoked earlier; one frame
			// passes before the UI-closed check and the navigation refresh.
			onEnd?.Invoke();
			yield return null;
			Singleton<UIManager>.Instance?.CheckIfEveryUIClosed();
			Singleton<GameUINavigationManager>.Instance.RefreshNavigation();
		}

		void ClickedToContinue()
		{
			l_waitInput = false;
		}
    }
}
