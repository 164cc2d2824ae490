/*
 * Decides, per message, whether the game's message HUD shows it, and keeps the chat window from
 * opening by itself. ShowMessagePrefix and QueueUnlockMsgPrefix ask ShouldShowMessage or
 * ShouldShowUnlock, which match localization keys in the text against the plugin's settings. When
 * a message is suppressed, the prefix skips the original method and writes the text to the HUD log
 * through the reflected AddLog. ChatUpdatePostfix runs after each Chat.Update and hides the window
 * unless the user opened it, which it tracks in _manualChat. Private game members are resolved
 * once, at type initialization, and if one is missing the patches let the original game code run.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace NoMessageHudToggle
{
    internal static class NoMessageHudPatches
    {
        /// <summary>
        /// Reflected handle to Chat's private m_chatWindow field. If it cannot be resolved it is
        /// null, and ChatUpdatePostfix then does nothing.
        /// </summary>
        private static readonly FieldInfo ChatWindowField =
            AccessTools.Field(typeof(Chat), "m_chatWindow");

        private static readonly FieldInfo ChatInputField =
            AccessTools.Field(typeof(Chat), "m_input");

        /// <summary>
        /// MessageHud.AddLog resolved by name, so suppressed messages can still reach the log. If
        /// it is null, both prefixes return true and the original runs, so no message is lost.
        /// </summary>
        private static readonly MethodInfo HudAddLogMethod =
            AccessTools.Method(typeof(MessageHud), "AddLog");

        /// <summary>
        /// AccessTools first looks the type up by name across the loaded assemblies, then
        /// Type.GetType tries an assembly-qualified name. throwOnError false makes a miss give null
        /// instead of throwing, and the two members below then stay null.
        /// </summary>
        private static readonly Type LocalizationType =
            AccessTools.TypeByName("Localization") ??
            Type.GetType(
                "Localization, assembly_guiutils",
                throwOnError: false
            );

        /// <summary>
        /// Getter of the static "instance" property, so it is later invoked with a null target.
        /// </summary>
        private static readonly MethodInfo
            LocalizationInstanceGetter =
                LocalizationType == null
                    ? null
                    : AccessTools.PropertyGetter(
                        LocalizationType,
                        "instance"
                    );

        /// <summary>
        /// The Localize overload that takes exactly one string, chosen by its parameter list so
        /// that other overloads are not picked.
        /// </summary>
        private static readonly MethodInfo LocalizeTextMethod =
            LocalizationType == null
                ? null
                : AccessTools.Method(
                    LocalizationType,
                    "Localize",
                    new[] { typeof(string) }
                );

        /// <summary>
        /// The Chat instance the user opened by hand. While it is set, that window may stay visible
        /// after focus and input are gone. It is cleared once the window closes, when the feature
        /// is off, or when patches are removed.
        /// </summary>
        private static Chat _manualChat;

        /// <summary>
        /// Called by the plugin's RemovePatches and by the postfix when the feature is off. This
        /// keeps a stale reference from letting a window stay open after the mod is turned back on.
        /// </summary>
        internal static void ResetChatState()
        {
            _manualChat = null;
        }

        public static void ChatUpdatePostfix(Chat __instance)
        {
            // When the mod is toggled off or the popup setting is false, the manual-open memory is
            // dropped and the chat is left exactly as the game left it.
            if (!NoMessageHudTogglePlugin.IsModActive() ||
                !NoMessageHudTogglePlugin.DisableAutomaticChatPopup)
            {
                ResetChatState();
                return;
            }

            if (__instance == null ||
                ChatWindowField == null ||
                ChatInputField == null)
            {
                return;
            }

            Component chatInput =
                ChatInputField.GetValue(__instance)
                    as Component;

            Component chatWindow =
                ChatWindowField.GetValue(__instance)
                    as Component;

            if (chatInput == null || chatWindow == null)
            {
                return;
            }

            // The chat counts as opened by hand if it has focus or its input object is itself
            // active. activeSelf ignores the state of parent objects.
            bool manuallyOpen =
                __instance.HasFocus() ||
                chatInput.gameObject.activeSelf;

            if (manuallyOpen)
            {
                // Remembering the instance lets the window stay up after focus leaves the input,
                // for example after a message is sent.
                _manualChat = __instance;
                return;
            }

            // After a manual open the window is left alone until it goes inactive. Clearing the
            // state at that point means the next automatic popup is hidden again.
            if (_manualChat == __instance)
            {
                if (chatWindow.gameObject.activeSelf)
                {
                    return;
                }

                ResetChatState();
            }

            // Hide is called first, and the window object is then deactivated directly if it is
            // still active afterwards.
            __instance.Hide();

            if (chatWindow.gameObject.activeSelf)
            {
                chatWindow.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returning true runs the original ShowMessage, and returning false skips it. The
        /// parameter ___m_showDespiteHiddenHUD uses Harmony's triple-underscore injection to write
        /// MessageHud's private field m_showDespiteHiddenHUD by reference.
        /// </summary>
        public static bool ShowMessagePrefix(
            MessageHud __instance,
            MessageHud.MessageType type,
            string text,
            int amount,
            Sprite icon,
            bool showDespiteHiddenHUD,
            bool log,
            ref bool ___m_showDespiteHiddenHUD)
        {
            if (ShouldShowMessage(
                type,
                text,
                amount,
                icon))
            {
                return true;
            }

            // A suppressed message is logged only if the caller asked for logging and the HUD is
            // not hidden by the user, or the call says to show it anyway. Only Center and TopLeft
            // types are logged.
            if (log &&
                (!Hud.IsUserHidden() ||
                showDespiteHiddenHUD))
            {
                if (
                    type == MessageHud.MessageType.Center ||
                    type == MessageHud.MessageType.TopLeft
                )
                {
                    // Without the reflected members the original runs, so the message is shown on
                    // screen rather than dropped.
                    if (HudAddLogMethod == null ||
                        LocalizationInstanceGetter == null ||
                        LocalizeTextMethod == null)
                    {
                        return true;
                    }

                    object localization =
                        LocalizationInstanceGetter.Invoke(
                            null,
                            null
                        );

                    // The localization singleton can be null, and then the original runs instead.
                    if (localization == null)
                    {
                        return true;
                    }

                    object localizedText =
                        LocalizeTextMethod.Invoke(
                            localization,
                            new object[] { text }
                        );

                    HudAddLogMethod.Invoke(
                        __instance,
                        new object[] { localizedText }
                    );
                }
            }

            // The field is set to the call's flag on every suppressed path, including those that
            // logged nothing.
            ___m_showDespiteHiddenHUD =
                showDespiteHiddenHUD;

            return false;
        }

        /// <summary>
        /// The suppressed unlock goes to the log as raw "topic: description" text with no
        /// localization, for example "$msg_newrecipe: ...". The private counter m_unlockMsgCount is
        /// still raised by one through field injection.
        /// </summary>
        public static bool QueueUnlockMsgPrefix(
            MessageHud __instance,
            Sprite icon,
            string topic,
            string description,
            ref int ___m_unlockMsgCount)
        {
            if (ShouldShowUnlock(icon, topic, description))
            {
                return true;
            }

            if (HudAddLogMethod == null)
            {
                return true;
            }

            HudAddLogMethod.Invoke(
                __instance,
                new object[]
                {
                    topic + ": " + description
                }
            );

            ___m_unlockMsgCount++;

            return false;
        }

        /// <summary>
        /// The checks run in a fixed order: inactive or empty text shows the message, then the
        /// $event_ prefix, then the Center type, then key substrings, and finally HideOther.
        /// Example: a Center message "$event_..." with HideEvents false and HideCenterMessages true
        /// is shown, because the event check comes first.
        /// </summary>
        internal static bool ShouldShowMessage(
            MessageHud.MessageType type,
            string text,
            int amount,
            Sprite icon)
        {
            if (!NoMessageHudTogglePlugin.IsModActive())
            {
                return true;
            }

            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            if (text.StartsWith(
                "$event_",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin.HideEvents;
            }

            if (type == MessageHud.MessageType.Center)
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideCenterMessages;
            }

            // IndexOf finds the key anywhere in the text and ignores case. This applies only to
            // non-Center types, because Center messages have already returned.
            if (text.IndexOf(
                "$msg_added",
                StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideItemPickup;
            }

            if (text.IndexOf(
                "$inventory_logs_new",
                StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideInventoryNotifications;
            }

            if (text.IndexOf(
                "$msg_skillup",
                StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideSkillUp;
            }

            return
                !NoMessageHudTogglePlugin.HideOther;
        }

        /// <summary>
        /// Exact-match keys are tested before the "$msg_new" prefix fallback. All four of them
        /// begin with "$msg_new", so moving the fallback up would send them to HideNewItems. Equals
        /// also keeps "$msg_newstation_level" from being caught by "$msg_newstation". An empty
        /// topic falls to HideOther.
        /// </summary>
        internal static bool ShouldShowUnlock(
            Sprite icon,
            string topic,
            string description)
        {
            if (!NoMessageHudTogglePlugin.IsModActive())
            {
                return true;
            }

            if (string.IsNullOrEmpty(topic))
            {
                return
                    !NoMessageHudTogglePlugin.HideOther;
            }

            if (topic.Equals(
                "$msg_newmaterial",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideNewMaterials;
            }

            if (topic.Equals(
                "$msg_newrecipe",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideNewRecipes;
            }

            if (topic.Equals(
                "$msg_newstation",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideNewStations;
            }

            if (topic.Equals(
                "$msg_newstation_level",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideStationLevelUp;
            }

            if (topic.StartsWith(
                "$msg_new",
                StringComparison.OrdinalIgnoreCase))
            {
                return
                    !NoMessageHudTogglePlugin
                        .HideNewItems;
            }

            return
                !NoMessageHudTogglePlugin.HideOther;
        }
    }
}
