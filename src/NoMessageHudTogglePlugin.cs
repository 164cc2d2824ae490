/*
 * A BepInEx plugin that binds the settings, applies and removes the Harmony patches in
 * NoMessageHudPatches, and exposes each setting through a static property that the patches read
 * via Instance. Awake binds every entry, sets the runtime flag from Enabled, patches if that flag
 * is on, and records the config file's write time. Update then runs every frame: it polls the file
 * and reloads it after a short delay once its write time changes, and it checks the hotkey. The
 * hotkey only flips the runtime flag and patches or unpatches, without writing configuration.
 * OnDestroy removes all of this plugin's patches and clears Instance.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace NoMessageHudToggle
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class NoMessageHudTogglePlugin :
        BaseUnityPlugin
    {
        private const string GUID = "com.obdeza.NoMessageHudToggle";
        private const string NAME = "No Message HUD Toggle";
        private const string VERSION = "1.4.0";
        /// <summary>
        /// Set in Awake. OnDestroy reaches it through a null-conditional call.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Created with GUID as its id. RemovePatches unpatches by that id, so only this plugin's
        /// prefixes and postfix are removed.
        /// </summary>
        private Harmony _harmony;
        private ConfigEntry<bool> _enabled;
        private ConfigEntry<KeyboardShortcut> _toggleHotkey;
        private ConfigEntry<bool> _hideItemPickup;
        private ConfigEntry<bool> _hideInventoryNotifications;
        private ConfigEntry<bool> _hideSkillUp;
        private ConfigEntry<bool> _hideNewItems;
        private ConfigEntry<bool> _hideNewMaterials;
        private ConfigEntry<bool> _hideNewRecipes;
        private ConfigEntry<bool> _hideNewStations;
        private ConfigEntry<bool> _hideStationLevelUp;
        private ConfigEntry<bool> _hideEvents;
        private ConfigEntry<bool> _hideCenterMessages;
        private ConfigEntry<bool> _hideOther;
        private ConfigEntry<bool> _disableAutomaticChatPopup;
        /// <summary>
        /// Runtime on/off state. It starts from _enabled, but the hotkey changes only this field
        /// and never the stored setting.
        /// </summary>
        private bool _modActive;

        // Configuration auto-reload
        private const float ConfigCheckInterval = 0.5f;
        /// <summary>
        /// Delay between seeing a new write time and reloading. Every further change of write time
        /// re-arms _configReloadTime, so repeated writes keep pushing the reload back.
        /// </summary>
        private const float ConfigReloadDelay = 0.25f;
        /// <summary>
        /// Unscaled time of the next allowed poll of the config file.
        /// </summary>
        private float _nextConfigCheckTime = 0f;
        /// <summary>
        /// Unscaled time at which a pending reload becomes due.
        /// </summary>
        private float _configReloadTime = 0f;
        private bool _configReloadPending = false;
        /// <summary>
        /// Baseline write time. It stays at MinValue if the file was missing at startup, so a file
        /// that appears later reads as a change and is reloaded.
        /// </summary>
        private DateTime _lastConfigWriteTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Static handle that the patch code uses to reach settings. When it is null, every
        /// accessor below returns false.
        /// </summary>
        internal static NoMessageHudTogglePlugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Only the starting value of _modActive is read from this entry. The hotkey never
            // writes it back.
            _enabled = Config.Bind(
                "General",
                "Enabled",
                true,
                "Enable the mod when the game starts. / " +
                "Включать мод при запуске игры. " +
                "This controls the initial state only. " +
                "Pressing the toggle hotkey does not change this setting. / " +
                "Этот параметр определяет только начальное состояние. " +
                "Нажатие клавиши переключения не изменяет эту настройку."
            );

            _toggleHotkey = Config.Bind(
                "General",
                "Toggle Hotkey",
                new KeyboardShortcut(KeyCode.F8),
                "Hotkey used to temporarily enable or disable the mod during gameplay. / " +
                "Клавиша для временного включения или отключения мода во время игры. " +
                "Pressing this key does not modify or save configuration values. / " +
                "Нажатие этой клавиши не изменяет и не сохраняет настройки конфигурации."
            );

            _hideItemPickup = Config.Bind(
                "Messages",
                "Hide Item Pickup",
                true,
                "Hide item pickup notifications. / " +
                "Скрывать сообщения о получении предметов. " +
                "Includes items picked up from the ground and item drops from creatures. / " +
                "Включает предметы, подобранные с земли, и добычу, выпавшую из существ."
            );

            _hideInventoryNotifications = Config.Bind(
                "Messages",
                "Hide Inventory Notifications",
                true,
                "Hide the summary notification shown after new content unlock messages. / " +
                "Скрывать итоговое уведомление после сообщений об открытии нового содержимого. " +
                "Uses $inventory_logs_new and reports the number of new discoveries. / " +
                "Использует $inventory_logs_new и сообщает количество новых открытий."
            );

            _hideSkillUp = Config.Bind(
                "Messages",
                "Hide Skill Up",
                true,
                "Hide skill level-up notifications. / " +
                "Скрывать сообщения о повышении уровня навыков. " +
                "Examples: Running, Jump, Clubs, Crafting, Cooking and Farming. / " +
                "Примеры: бег, прыжок, дубины, крафт, готовка и фермерство."
            );

            _hideNewItems = Config.Bind(
                "Messages",
                "Hide New Items",
                true,
                "Hide notifications for newly discovered items and other new content. / " +
                "Скрывать уведомления об открытии новых предметов и другого нового содержимого. " +
                "Applies to $msg_new* unlock categories without a dedicated setting. " +
                "Dedicated settings always take priority, including when set to false. / " +
                "Применяется к категориям открытия $msg_new* без отдельной настройки. " +
                "Отдельные настройки всегда имеют приоритет, в том числе при значении false."
            );

            _hideNewMaterials = Config.Bind(
                "Messages",
                "Hide New Materials",
                true,
                "Hide notifications when a new material is discovered. / " +
                "Скрывать уведомления об открытии новых материалов. " +
                "Uses messages such as $msg_newmaterial. / " +
                "Использует сообщения вида $msg_newmaterial."
            );

            _hideNewRecipes = Config.Bind(
                "Messages",
                "Hide New Recipes",
                true,
                "Hide notifications when a new recipe is discovered. / " +
                "Скрывать уведомления об открытии новых рецептов. " +
                "Uses messages such as $msg_newrecipe. / " +
                "Использует сообщения вида $msg_newrecipe."
            );

            _hideNewStations = Config.Bind(
                "Messages",
                "Hide New Stations",
                true,
                "Hide notifications when a new crafting station is discovered. / " +
                "Скрывать уведомления об открытии новых ремесленных станций. " +
                "Examples: Workbench, Forge and other crafting stations. / " +
                "Примеры: верстак, кузница и другие ремесленные станции."
            );

            _hideStationLevelUp = Config.Bind(
                "Messages",
                "Hide Station Level Up",
                true,
                "Hide crafting station level-up notifications. / " +
                "Скрывать уведомления о повышении уровня ремесленных станций. " +
                "Examples: Workbench and Forge upgrades. / " +
                "Примеры: улучшение верстака и кузницы."
            );

            _hideEvents = Config.Bind(
                "Messages",
                "Hide Events",
                false,
                "Hide global event and raid notifications. / " +
                "Скрывать глобальные события и уведомления о рейдах. " +
                "Includes messages starting with $event_. " +
                "Event messages are controlled separately and are not affected by Hide Center Messages. / " +
                "Включает сообщения, начинающиеся с $event_. " +
                "Сообщения событий управляются отдельно и не зависят от Hide Center Messages. " +
                "Disabled by default, so raids and events remain visible. / " +
                "По умолчанию отключено, поэтому рейды и события остаются видимыми."
            );

            _hideCenterMessages = Config.Bind(
                "Messages",
                "Hide Center Messages",
                true,
                "Hide regular center-screen Message HUD notifications. / " +
                "Скрывать обычные сообщения Message HUD по центру экрана. " +
                "Includes resting, rested, station and other center-screen messages. " +
                "Raid and event messages are controlled separately by Hide Events. / " +
                "Включает сообщения об отдыхе, хорошем отдыхе, станках и другие сообщения по центру экрана. " +
                "Сообщения о рейдах и событиях управляются отдельно через Hide Events."
            );

            _hideOther = Config.Bind(
                "Messages",
                "Hide Other",
                false,
                "Hide other Message HUD notifications that do not match a specific category. / " +
                "Скрывать остальные уведомления Message HUD, которые не относятся к отдельной категории. " +
                "Disabled by default, so unknown messages remain visible. / " +
                "По умолчанию отключено, поэтому неизвестные сообщения остаются видимыми."
            );

            _disableAutomaticChatPopup = Config.Bind(
                "Chat",
                "Disable Automatic Chat Popup",
                true,
                "Prevent chat from automatically appearing on incoming messages and player join/leave notifications. / " +
                "Запретить автоматическое появление чата при сообщениях, входе и выходе игроков. " +
                "Chat can still be opened manually using Enter; incoming messages are not discarded. / " +
                "Чат по-прежнему открывается вручную через Enter; сообщения не удаляются."
            );

            // Harmony is created even when the mod starts off, so ToggleMod can patch later.
            _modActive = _enabled.Value;
            _harmony = new Harmony(GUID);

            if (_modActive)
            {
                ApplyPatches();
            }

            // The watcher runs after all entries are bound, so the write time it records is the
            // baseline and is not seen as a change.
            InitializeConfigWatcher();

            Log.LogInfo(
                $"{NAME} {VERSION} loaded. " +
                $"State: {(_modActive ? "ON" : "OFF")}. " +
                $"Toggle: {_toggleHotkey.Value}"
            );
        }

        /// <summary>
        /// The config poll runs first, so reloads happen every frame whether or not the hotkey is
        /// pressed. The hotkey is ignored while a text field is taking input.
        /// </summary>
        private void Update()
        {
            HandleConfigAutoReload();

            if (!_toggleHotkey.Value.IsDown())
            {
                return;
            }

            if (IsInputBlocked())
            {
                return;
            }

            ToggleMod();
        }

        /// <summary>
        /// Example: at 10.0 s a new write time is seen, so a reload becomes pending and is due at
        /// 10.25 s. The first frame at or after 10.25 s passes the throttle because a due reload is
        /// not held back, and it reloads. Any exception is logged and polling continues on later
        /// frames.
        /// </summary>
        private void HandleConfigAutoReload()
        {
            try
            {
                // Polling is throttled to once every ConfigCheckInterval seconds of unscaled time,
                // so it keeps working when the game is paused or time-scaled. A pending reload that
                // is due is not held back until the next check.
                if (Time.unscaledTime < _nextConfigCheckTime &&
                    !(_configReloadPending && Time.unscaledTime >= _configReloadTime))
                {
                    return;
                }

                // The next poll is scheduled before the file checks, so a missing file or empty
                // path is retried every 0.5 s and not on every frame.
                _nextConfigCheckTime =
                    Time.unscaledTime + ConfigCheckInterval;

                string configPath = Config.ConfigFilePath;

                if (string.IsNullOrEmpty(configPath))
                {
                    return;
                }

                if (!System.IO.File.Exists(configPath))
                {
                    return;
                }

                DateTime currentWriteTimeUtc =
                    System.IO.File.GetLastWriteTimeUtc(configPath);

                // Inequality also catches a write time that moved backwards, for example when the
                // file is replaced with an older copy.
                if (currentWriteTimeUtc != _lastConfigWriteTimeUtc)
                {
                    _lastConfigWriteTimeUtc = currentWriteTimeUtc;
                    _configReloadPending = true;
                    _configReloadTime =
                        Time.unscaledTime + ConfigReloadDelay;
                }

                if (!_configReloadPending)
                {
                    return;
                }

                if (Time.unscaledTime < _configReloadTime)
                {
                    return;
                }

                // Pending is cleared before the reload. ReloadConfiguration sets it again if the
                // reload fails or the file changes while it runs.
                _configReloadPending = false;

                ReloadConfiguration();
            }
            catch (Exception ex)
            {
                Log.LogError(
                    $"Failed to monitor configuration file: {ex}"
                );
            }
        }

        /// <summary>
        /// The write time is captured before Reload. SaveOnConfigSet is turned off around Reload so
        /// that values set by the reload do not save the file and change its write time, which
        /// would set off another reload. The finally block restores the earlier setting even if
        /// Reload throws.
        /// </summary>
        private void ReloadConfiguration()
        {
            try
            {
                string configPath =
                    Config.ConfigFilePath;

                if (!System.IO.File.Exists(configPath))
                {
                    return;
                }

                DateTime observedWriteTimeUtc =
                    System.IO.File.GetLastWriteTimeUtc(configPath);

                Log.LogInfo(
                    "Configuration file changed. " +
                    "Reloading configuration..."
                );

                bool previousSaveOnConfigSet =
                    Config.SaveOnConfigSet;

                Config.SaveOnConfigSet = false;

                try
                {
                    Config.Reload();
                }
                finally
                {
                    Config.SaveOnConfigSet =
                        previousSaveOnConfigSet;
                }

                // A second read of the write time shows whether another write landed during the
                // reload.
                DateTime reloadedWriteTimeUtc =
                    System.IO.File.GetLastWriteTimeUtc(configPath);

                // The baseline is set to the time seen before the reload. A write that happened
                // mid-reload therefore still differs from the baseline on the next poll.
                _lastConfigWriteTimeUtc =
                    observedWriteTimeUtc;

                // If the file vanished or was written again during the reload, another reload is
                // scheduled ConfigReloadDelay from now, and the success message is not logged.
                if (!System.IO.File.Exists(configPath) ||
                    reloadedWriteTimeUtc != observedWriteTimeUtc)
                {
                    _configReloadPending = true;
                    _configReloadTime =
                        Time.unscaledTime + ConfigReloadDelay;

                    Log.LogInfo(
                        "Configuration changed during reload. " +
                        "A new reload is pending."
                    );

                    return;
                }

                Log.LogInfo(
                    "Configuration reloaded successfully."
                );
            }
            catch (Exception ex)
            {
                Log.LogError(
                    $"Failed to reload configuration: {ex}"
                );

                // After a failure the reload is retried one second of unscaled time later.
                _configReloadPending = true;
                _configReloadTime =
                    Time.unscaledTime + 1f;
            }
        }

        /// <summary>
        /// Sets the baseline write time and the first poll time, and clears any pending reload. If
        /// the file is missing, only a warning is logged and the baseline stays at MinValue.
        /// </summary>
        private void InitializeConfigWatcher()
        {
            try
            {
                if (Config == null)
                {
                    return;
                }

                string configPath =
                    Config.ConfigFilePath;

                if (string.IsNullOrEmpty(configPath))
                {
                    return;
                }

                if (!System.IO.File.Exists(configPath))
                {
                    Log.LogWarning(
                        "Configuration file does not exist: " +
                        configPath
                    );

                    return;
                }

                _lastConfigWriteTimeUtc =
                    System.IO.File.GetLastWriteTimeUtc(configPath);

                _nextConfigCheckTime =
                    Time.unscaledTime + ConfigCheckInterval;

                _configReloadPending = false;

                Log.LogInfo(
                    "Configuration auto-reload enabled. " +
                    $"File: {configPath}"
                );
            }
            catch (Exception ex)
            {
                Log.LogError(
                    $"Failed to initialize configuration auto-reload: {ex}"
                );
            }
        }

        /// <summary>
        /// The toggle hotkey is ignored while chat has focus, the console is visible, a text input
        /// dialog is visible, or the minimap is taking text input. Only Chat.instance is
        /// null-checked, and the other checks are static calls.
        /// </summary>
        private static bool IsInputBlocked()
        {
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return true;
            }

            if (Console.IsVisible())
            {
                return true;
            }

            if (TextInput.IsVisible())
            {
                return true;
            }

            if (Minimap.InTextInput())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flips only the runtime flag and applies or removes the patches to match. Settings are
        /// not changed or saved.
        /// </summary>
        private void ToggleMod()
        {
            _modActive = !_modActive;

            if (_modActive)
            {
                ApplyPatches();

                Log.LogInfo(
                    "No Message HUD: ON. " +
                    "Configuration values were not changed."
                );

                return;
            }

            RemovePatches();

            Log.LogInfo(
                "No Message HUD: OFF. " +
                "Configuration values were not changed."
            );
        }

        /// <summary>
        /// Existing patches are removed first, so repeated calls do not stack duplicate prefixes or
        /// postfixes. Each target is looked up on its own, so a missing method is logged and the
        /// others are still patched. An exception stops any patches after it, but it is caught and
        /// logged.
        /// </summary>
        private void ApplyPatches()
        {
            try
            {
                RemovePatches();

                MethodInfo showMessage = AccessTools.Method(
                    typeof(MessageHud),
                    "ShowMessage"
                );

                if (showMessage == null)
                {
                    Log.LogError(
                        "Could not find MessageHud.ShowMessage!"
                    );
                }
                else
                {
                    _harmony.Patch(
                        original: showMessage,
                        prefix: new HarmonyMethod(
                            typeof(NoMessageHudPatches),
                            nameof(
                                NoMessageHudPatches.ShowMessagePrefix
                            )
                        )
                    );

                    Log.LogInfo(
                        "Patched MessageHud.ShowMessage."
                    );
                }

                MethodInfo queueUnlock = AccessTools.Method(
                    typeof(MessageHud),
                    "QueueUnlockMsg"
                );

                if (queueUnlock == null)
                {
                    Log.LogError(
                        "Could not find MessageHud.QueueUnlockMsg!"
                    );
                }
                else
                {
                    _harmony.Patch(
                        original: queueUnlock,
                        prefix: new HarmonyMethod(
                            typeof(NoMessageHudPatches),
                            nameof(
                                NoMessageHudPatches
                                    .QueueUnlockMsgPrefix
                            )
                        )
                    );

                    Log.LogInfo(
                        "Patched MessageHud.QueueUnlockMsg."
                    );
                }

                MethodInfo chatUpdate = AccessTools.Method(
                    typeof(Chat),
                    "Update"
                );

                if (chatUpdate != null)
                {
                    _harmony.Patch(
                        original: chatUpdate,
                        postfix: new HarmonyMethod(
                            typeof(NoMessageHudPatches),
                            nameof(
                                NoMessageHudPatches.ChatUpdatePostfix
                            )
                        )
                    );

                    Log.LogInfo(
                        "Patched Chat.Update for automatic chat popup suppression."
                    );
                }
                else
                {
                    Log.LogWarning(
                        "Chat.Update not found; chat popup suppression unavailable."
                    );
                }

                Log.LogInfo(
                    "No Message HUD patches applied."
                );
            }
            catch (Exception ex)
            {
                Log.LogError(
                    $"Failed to apply No Message HUD patches: {ex}"
                );
            }
        }

        /// <summary>
        /// Chat state is reset first, even when _harmony is null, so no manual-open memory outlives
        /// the patches. Each patch type is unpatched under this plugin's GUID, and missing targets
        /// are skipped.
        /// </summary>
        private void RemovePatches()
        {
            NoMessageHudPatches.ResetChatState();

            try
            {
                if (_harmony == null)
                {
                    return;
                }

                MethodInfo showMessage = AccessTools.Method(
                    typeof(MessageHud),
                    "ShowMessage"
                );

                MethodInfo queueUnlock = AccessTools.Method(
                    typeof(MessageHud),
                    "QueueUnlockMsg"
                );

                MethodInfo chatUpdate = AccessTools.Method(
                    typeof(Chat),
                    "Update"
                );

                if (chatUpdate != null)
                {
                    _harmony.Unpatch(
                        original: chatUpdate,
                        type: HarmonyPatchType.Postfix,
                        harmonyID: GUID
                    );
                }

                if (showMessage != null)
                {
                    _harmony.Unpatch(
                        original: showMessage,
                        type: HarmonyPatchType.Prefix,
                        harmonyID: GUID
                    );
                }

                if (queueUnlock != null)
                {
                    _harmony.Unpatch(
                        original: queueUnlock,
                        type: HarmonyPatchType.Prefix,
                        harmonyID: GUID
                    );
                }
            }
            catch (Exception ex)
            {
                Log.LogError(
                    $"Failed to remove No Message HUD patches: {ex}"
                );
            }
        }

        /// <summary>
        /// False before Awake and after OnDestroy, so the decision methods then let every message
        /// through.
        /// </summary>
        internal static bool IsModActive()
        {
            return Instance != null &&
                   Instance._modActive;
        }

        /// <summary>
        /// Each accessor reads .Value on every call, so a reloaded setting takes effect on the next
        /// message without repatching. Each returns false when there is no Instance.
        /// </summary>
        internal static bool HideItemPickup =>
            Instance != null &&
            Instance._hideItemPickup.Value;

        internal static bool HideInventoryNotifications =>
            Instance != null &&
            Instance._hideInventoryNotifications.Value;

        internal static bool HideSkillUp =>
            Instance != null &&
            Instance._hideSkillUp.Value;

        internal static bool HideNewItems =>
            Instance != null &&
            Instance._hideNewItems.Value;

        internal static bool HideNewMaterials =>
            Instance != null &&
            Instance._hideNewMaterials.Value;

        internal static bool HideNewRecipes =>
            Instance != null &&
            Instance._hideNewRecipes.Value;

        internal static bool HideNewStations =>
            Instance != null &&
            Instance._hideNewStations.Value;

        internal static bool HideStationLevelUp =>
            Instance != null &&
            Instance._hideStationLevelUp.Value;

        internal static bool HideEvents =>
            Instance != null &&
            Instance._hideEvents.Value;

        internal static bool HideCenterMessages =>
            Instance != null &&
            Instance._hideCenterMessages.Value;

        internal static bool HideOther =>
            Instance != null &&
            Instance._hideOther.Value;

        internal static bool DisableAutomaticChatPopup =>
            Instance != null &&
            Instance._disableAutomaticChatPopup.Value;

        /// <summary>
        /// UnpatchSelf removes every patch registered under this Harmony id. Instance is cleared
        /// only if it still points to this object, so a newer instance is left in place.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                _harmony?.UnpatchSelf();
            }
            catch (Exception ex)
            {
                Log?.LogError(
                    $"Failed to unpatch: {ex}"
                );
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
