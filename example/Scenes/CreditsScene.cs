// The host's part: builds SCN_Credits: the credits screen (CreditScreenBehaviour) with one scrolling credits step,
// its fade and back button, on top of the basics every scene holds.
using System;
using System.Reflection;
using I2.Loc;
using Solbevio.Example.Host;
using Solbevio.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solbevio.Example.Scenes
{
    /// <summary>
    /// Wires the credits screen by creating its objects and setting CreditScreenBehaviour's fields
    /// by name, since the component is known here only through its type name.
    /// </summary>
    public static class CreditsScene
    {
        public static void Build()
        {
            MenuScene.BuildBasics("Credits");

            GameObject l_canvas = SceneWiring.NewObject("Canvas", null, true);
            l_canvas.AddComponent<Canvas>();
            GameObject l_screen = SceneWiring.Child("CreditScreen", l_canvas.transform);
            // The behaviour is held as a plain Component, so every field on it below is set by
            // name through SceneWiring.
            Component l_credits = SceneWiring.Add(l_screen, "Solbevio.UI.CreditScreenBehaviour");

            GameObject l_textParent = SceneWiring.Child("TextParent", l_screen.transform);
            CanvasGroup l_textGroup = l_textParent.AddComponent<CanvasGroup>();
            // The text group starts invisible.
            l_textGroup.alpha = 0f;
            SceneWiring.Set(l_credits, "m_textParent", (RectTransform)l_textParent.transform);
            SceneWiring.Set(l_credits, "m_textParentCanvasGroup", l_textGroup);
            TextMeshProUGUI l_text = MenuScene.NewText(l_textParent.transform, "CreditsText", LocalizationManager.GetTranslation("Credits/Text"));
            // The step ends when the text has scrolled from here to the screen's centre.
            l_text.transform.position = new Vector3(0f, -100f, 0f);
            SceneWiring.Set(l_credits, "m_textFinalThanks", MenuScene.NewText(l_textParent.transform, "FinalThanks", LocalizationManager.GetTranslation("Credits/Thanks")));

            // If the nested step type is not found, m_creditSteps is left unset and the screen has
            // no credit step.
            Type l_stepType = Assets.FindType("Solbevio.UI.CreditScreenBehaviour.CreditStep");
            if (l_stepType != null)
            {
                object l_step = Activator.CreateInstance(l_stepType);
                SceneWiring.Set(l_step, "textRect", (RectTransform)l_text.transform);
                // An empty array: the step plays no background animation timings.
                SceneWiring.Set(l_step, "bgAnim", Array.CreateInstance(Assets.FindType("Solbevio.UI.CreditScreenBehaviour.AnimTime"), 0));
                SceneWiring.Set(l_step, "exitEvent", new UnityEvent());
                // A one-element array of the step type, so the single step fits the field's array
                // type.
                Array l_steps = Array.CreateInstance(l_stepType, 1);
                l_steps.SetValue(l_step, 0);
                SceneWiring.Set(l_credits, "m_creditSteps", l_steps);
            }

            GameObject l_fade = SceneWiring.Child("Fade", l_screen.transform);
            l_fade.AddComponent<Image>().color = Color.black;
            // The fade starts as an opaque black cover and is marked as in its entry state.
            l_fade.AddComponent<CanvasGroup>().alpha = 1f;
            UIAnimationBehaviour l_fadeAnim = MenuScene.FadeAnimation(l_fade, "FadeAnim");
            l_fadeAnim.m_currentState = UIAnimationType.ENTRY;
            SceneWiring.Set(l_credits, "m_fadeAnim", l_fadeAnim);

            Button l_back = MenuScene.NewButton(l_screen.transform, "BackButton", out TextMeshProUGUI l_backText);
            l_backText.text = LocalizationManager.GetTranslation("Menu/Back");
            // The lambda captures l_credits and calls BackToMenu on it by name when clicked.
            l_back.onClick.AddListener(() => MenuScene.Call(l_credits, "BackToMenu"));
            SceneWiring.Set(l_credits, "m_backBTN", l_back);
            // Must follow the m_backBTN assignment above, since ShownByAnimations reads the button
            // back from that field.
            ShownByAnimations(l_credits, l_screen.transform);

            // Wiring happens before the canvas is activated, so components that wake on activation
            // find their fields already set.
            SceneWiring.AutoWire(l_canvas);
            l_canvas.SetActive(true);
        }

        /// <summary>
        /// The back button and the "press any button" prompt are hidden until their animations show them: the back
        /// button when the credits come from the menu, the prompt when they have rolled from play.
        /// </summary>
        private static void ShownByAnimations(Component p_credits, Transform p_screen)
        {
            // Adding a CanvasGroup at alpha 0 keeps the button invisible until its fade animation
            // raises it.
            GameObject l_back = SceneWiring.Get<Button>(p_credits, "m_backBTN").gameObject;
            l_back.AddComponent<CanvasGroup>().alpha = 0f;
            SceneWiring.Set(p_credits, "m_backBTNAnim", MenuScene.FadeAnimation(l_back, "BackButtonAnim"));
            // The prompt is made under the screen and starts at alpha 0, so only its animation
            // reveals it.
            GameObject l_prompt = MenuScene.NewText(p_screen, "ClickToContinue", LocalizationManager.GetTranslation("UI/PressAnyButton")).gameObject;
            l_prompt.AddComponent<CanvasGroup>().alpha = 0f;
            SceneWiring.Set(p_credits, "m_clickToContinueAnim", MenuScene.FadeAnimation(l_prompt, "ClickToContinueAnim"));
        }
    }
}
