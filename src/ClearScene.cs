/*
 * Resets the game for a fresh load. On Awake it unloads every asset bundle held by BackendManager,
 * together with the assets loaded from them, then calls DestroySingleton on each manager and
 * guide, and finally loads LoadingScene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClearScene : MonoBehaviour
{
    void Awake()
    {
        // The bundle values are copied into a list first, before BackendManager's singleton is
        // destroyed further down.
        List<AssetBundle> bundles = new List<AssetBundle>(BackendManager.instance.loadedBundles.Values);
        for (int i = 0; i < bundles.Count; i++)
        {
            // Unload(true) also unloads the assets already loaded from each bundle, not just the
            // bundle itself.
            bundles[i].Unload(true);
        }

        GameController.DestroySingleton();
        AudienceManager.DestroySingleton();
        AudioManager.DestroySingleton();
        CustomizationManager.DestroySingleton();
        AbilityManager.DestroySingleton();
        AchievementManager.DestroySingleton();
        AdManager.DestroySingleton();
        AnalyticsManager.DestroySingleton();
        BackendManager.DestroySingleton();
        BoostManager.DestroySingleton();
        EventManager.DestroySingleton();
        FriendManager.DestroySingleton();
        IdleManager.DestroySingleton();
        InventoryManager.DestroySingleton();
        LiveEventsManager.DestroySingleton();
        PerkManager.DestroySingleton();
        PrestigeItemManager.DestroySingleton();
        SaveManager.DestroySingleton();
        TaskManager.DestroySingleton();
        IdleEngine.NotificationManager.DestroySingleton();

        EndorsementGuide.DestroySingleton();
        GuideManager.DestroySingleton();
        LoseElectionGuide.DestroySingleton();
        PrestigeGuide.DestroySingleton();
        SupportersGuide.DestroySingleton();
        UpgradeActiveGuide.DestroySingleton();
        UpgradePassiveGuide.DestroySingleton();

        DailyRewardManager.DestroySingleton();
        GameManager.DestroySingleton();

        // Loaded only after every teardown call above has run.
        SceneManager.LoadScene("LoadingScene");
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
