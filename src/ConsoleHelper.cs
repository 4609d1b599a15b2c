/*
 * Exposes two console commands: "Version" logs the app's full version and Quit closes the
 * application. The handlers are registered while the component is enabled and unregistered in
 * OnDestroy.
 */
using UnityEngine;
using Opencoding.CommandHandlerSystem;

class ConsoleHelper : MonoBehaviour
{
    private void OnEnable()
    {
        CommandHandlers.RegisterCommandHandlers(this);
    }

    private void OnDestroy()
    {
        CommandHandlers.UnregisterCommandHandlers(this);
    }

    [CommandHandler(Name = "Version")]
    void Version()
    {
        Debug.Log(AppInfo.fullVersion);
    }
    
    [CommandHandler]
    void Quit()
    {
        Application.Quit();
    }
}
