// The host's part: builds SCN_EndScreen: the end screen (EndScreenBehaviour) with its messages and its fade.
using I2.Loc;
using Solbevio.Example.Host;
using Solbevio.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Example.Scenes
{
    public static class EndScene
    {
        public static void Build()
        {
            MenuScene.BuildBasics("EndScreen");

            GameObject l_canvas = SceneWiring.NewObject("Canvas", null, true);
            l_canvas.AddComponent<Canvas>();
            GameObject l_screen = SceneWiring.Child("EndScreen", l_canvas.transform);
            Component l_end = SceneWiring.Add(l_screen, "Solbevio.UI.EndScreenBehaviour");

            // Two message slots: for i = 0 the child is Message1, and its text is the translation
            // of the term EndScreen/Message1.
            RectTransform[] l_messages = new RectTransform[2];
            for (int i = 0; i < l_messages.Length; i++)
            {
                GameObject l_message = SceneWiring.Child("Message" + (i + 1), l_screen.transform);
                MenuScene.NewText(l_message.transform, "Text", LocalizationManager.GetTranslation("EndScreen/Message" + (i + 1)));
                // The explicit cast throws if the child's transform is not a RectTransform.
                l_messages[i] = (RectTransform)l_message.transform;
            }
            // EndScreenBehaviour's fields are set by name, as the scene's inspector would; the
            // curve rises linearly from 0 at time 0 to 1 at time 1.
            SceneWiring.Set(l_end, "m_msgParents", l_messages);
            SceneWiring.Set(l_end, "m_initialPosition", new Vector2(-400f, 0f));
            SceneWiring.Set(l_end, "m_offset", new Vector2(20f, 20f));
            SceneWiring.Set(l_end, "m_msgDuration", 1f);
            SceneWiring.Set(l_end, "m_timeBetweenMSG", 0.5f);
            SceneWiring.Set(l_end, "m_msgAnimCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));

            GameObject l_fade = SceneWiring.Child("Fade", l_screen.transform);
            l_fade.AddComponent<Image>().color = Color.black;
            // At alpha 0 the black fade draws nothing, and ScreenPrinter.IsShown counts it and its
            // children as hidden until its animation raises the alpha.
            l_fade.AddComponent<CanvasGroup>().alpha = 0f;
            SceneWiring.Set(l_end, "m_fadeAnm", MenuScene.FadeAnimation(l_fade, "FadeAnim"));

            // Wiring runs before the canvas is activated, so it is complete by then.
            SceneWiring.AutoWire(l_canvas);
            l_canvas.SetActive(true);
        }
    }
}
