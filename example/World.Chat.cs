using Mirror;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Chat: a network object of the world scene (its commands are sent without authority and its Rpcs reach
/// every client), showing the messages of the local player's session.
/// </summary>
public static partial class World
{
    /// <summary>Seconds the chat text stays shown after a message.</summary>
    public const float ChatFadeTime = 3f;

    static partial void ChatWorld()
    {
        // The world's UI takes its focus from an event system, as the main menu's does.
        Obj("EventSystem").Add<UnityEngine.EventSystems.EventSystem>();

        GameObject canvas = Ui("ChatCanvas", null);
        canvas.Add<Canvas>();
        canvas.Add<NetworkIdentity>();
        Chat chat = canvas.Add<Chat>();

        Image background = Ui("Background", canvas.transform).Add<Image>();
        background.enabled = false;
        GameObject scrollView = Ui("Scroll View", canvas.transform);
        Text text = Ui("ChatText", Ui("Content", scrollView.transform).transform).Add<Text>();
        GameObject scrollBar = Ui("Scrollbar Vertical", scrollView.transform);
        Hidden(scrollBar);
        InputField input = Ui("ChatInput", canvas.transform).Add<InputField>();
        Hidden(input.gameObject);

        chat.Set("chatText", text).Set("chatInput", input).Set("chatBackground", background)
            .Set("chatScrollBar", scrollBar).Set("textFadeTimer", ChatFadeTime);
    }

    /// <summary>A canvas group that hides its element while enabled.</summary>
    static void Hidden(GameObject element)
    {
        CanvasGroup group = element.Add<CanvasGroup>();
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;
    }
}
