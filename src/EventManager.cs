/*
 * Polls registered game events once a second from a coroutine started in Start, passing each ready
 * event to OnGameEventScheduled while events are enabled and none is executing. Each event's
 * finish notice is relayed through OnGameEventFinished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class EventManager : Singleton<EventManager>
{

    private List<GameEvent> gameEvents = new List<GameEvent>();

    public delegate void GameEventAction(GameEvent gameEvent);
    public GameEventAction OnGameEventScheduled;
    public GameEventAction OnGameEventFinished;


    /// <summary>
    /// Turning this off pauses scheduling only; polling continues.
    /// </summary>
    public bool eventsEnabled = true;

    void Start()
    {
        StartCoroutine(CheckForEvents());
    }

    void Update() {

    }

    public void AddEvent(GameEvent gameEvent) {
        gameEvents.Add(gameEvent);
        // Adding an event twice polls it twice and relays its finish twice.
        gameEvent.OnGameEventFinished += GameEventFinished;
    }

    IEnumerator CheckForEvents()
    {
        while (true)
        {
            if (eventsEnabled)
            {
                for (int i = 0; i < gameEvents.Count; ++i)
                {
                    // EventsExecuting is rechecked per candidate, so if the handler marks an event
                    // executing, the rest of this pass waits.
                    if (gameEvents[i].IsReady() && !EventsExecuting())
                    {
                        OnGameEventScheduled(gameEvents[i]);
                    }
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    private void GameEventFinished(GameEvent gameEvent)
    {
        OnGameEventFinished(gameEvent);
    }

    public bool EventsExecuting() {
        for (int i = 0; i < gameEvents.Count; ++i)
        {
            if (gameEvents[i].executing)
            {
                return true;
            }
        }

        return false;
    }
}
