/*
 * A BepInEx plug-in that binds every setting to static entries the other classes read, ties three
 * hologram settings to a rebuild and then applies this assembly's Harmony patches. Each frame,
 * Update first calls Ego.Tick and, when graphics exist, Hologram.Pulse, then looks for a Pedestal
 * at or above the player's hovered object and turns the configured key presses into that
 * pedestal's requests. No key is read when there is no player or no hovered pedestal.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace TrophyPedestal
{
    // ====================================================================
    //  The loader's entry. Binds the config and applies the patches; every
    //  frame it ticks the ego boost, breathes the glow and reads the keys
    //  of the pedestal the player is looking at.
    // ====================================================================

    [BepInPlugin(GUID, "Trophy Pedestal", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves both as the plug-in's ID and as the Harmony ID its patches are applied under.
        /// </summary>
        internal const string GUID = "brilara.trophypedestal";

        internal static ManualLogSource Log;
        // Started with -nographics: nothing is drawn, so no hologram is built.
        internal static bool Headless;
        // Bumped when a setting that shapes the hologram changes, so every pedestal rebuilds.
        internal static int VisualRevision;

        // Ego
        internal static ConfigEntry<bool> EgoEnabled, EgoOnlyOwn;
        /// <summary>
        /// In minutes and percents, as the descriptions give; at the defaults each pedestal counted
        /// is worth 2 minutes, with 5 minutes the longest.
        /// </summary>
        internal static ConfigEntry<float> EgoRange, EgoMinutesPerPedestal, EgoMaxMinutes, EgoDamage, EgoStaminaRegen;
        // Hologram
        internal static ConfigEntry<Color> DefaultColor;
        internal static ConfigEntry<bool> ShowGear, Animate, Glow;
        internal static ConfigEntry<float> SpinSpeed, HoverHeight, FitSize, TrophyTurnStep;
        // Keys
        internal static ConfigEntry<KeyCode> BiggerKey, SmallerKey, ColorKey, TurnTrophyKey;

        /// <summary>
        /// The entries are bound before PatchAll, so they already exist when any patched method
        /// first runs.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            Headless = SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

            EgoEnabled = Config.Bind("Ego", "EgoEnabled", true, "Standing near pedestals with trophies gives the Ego boost.");
            EgoRange = Config.Bind("Ego", "EgoRange", 10f, "How near a pedestal must be to count, in metres.");
            EgoOnlyOwn = Config.Bind("Ego", "EgoOnlyOwn", false, "Count only the pedestals you built.");
            EgoMinutesPerPedestal = Config.Bind("Ego", "EgoMinutesPerPedestal", 2f, "Minutes of boost for each pedestal counted.");
            EgoMaxMinutes = Config.Bind("Ego", "EgoMaxMinutes", 5f, "The longest the boost lasts, in minutes.");
            EgoDamage = Config.Bind("Ego", "EgoDamage", 25f, "Extra damage while boosted, in percent.");
            EgoStaminaRegen = Config.Bind("Ego", "EgoStaminaRegen", 50f, "Extra stamina regen while boosted, in percent.");

            DefaultColor = Config.Bind("Hologram", "DefaultColor", new Color(0.3f, 0.85f, 1f, 0.45f), "The Default colour; its alpha is the opacity of every colour.");
            ShowGear = Config.Bind("Hologram", "ShowGear", true, "Humanoids hold their default weapon and shield.");
            Animate = Config.Bind("Hologram", "Animate", true, "The hologram plays the creature's animation.");
            Glow = Config.Bind("Hologram", "Glow", true, "A light in the hologram's colour.");
            SpinSpeed = Config.Bind("Hologram", "SpinSpeed", 20f, "How fast the hologram turns, in degrees a second.");
            HoverHeight = Config.Bind("Hologram", "HoverHeight", 0.75f, "Height of the hologram above the trophy, in metres.");
            FitSize = Config.Bind("Hologram", "FitSize", 1f, "The size of an Auto hologram, in metres.");
            TrophyTurnStep = Config.Bind("Trophy", "TrophyTurnStep", 15f, "Degrees the trophy turns for each press of the turn key.");

            BiggerKey = Config.Bind("Keys", "BiggerKey", KeyCode.Equals, "Makes the hologram of the hovered pedestal bigger.");
            SmallerKey = Config.Bind("Keys", "SmallerKey", KeyCode.Minus, "Makes the hologram of the hovered pedestal smaller.");
            ColorKey = Config.Bind("Keys", "ColorKey", KeyCode.Backslash, "Gives the hologram of the hovered pedestal the next colour.");
            TurnTrophyKey = Config.Bind("Keys", "TurnTrophyKey", KeyCode.RightBracket, "Turns the trophy on the hovered pedestal; with Shift, back.");

            // Only ShowGear, Animate and Glow are hooked here; other hologram settings such as
            // DefaultColor or FitSize raise no rebuild from this class.
            EventHandler rebuild = (sender, args) => { Hologram.ClearMaterials(); VisualRevision++; };
            ShowGear.SettingChanged += rebuild;
            Animate.SettingChanged += rebuild;
            Glow.SettingChanged += rebuild;

            // Applies every Harmony patch class found in this plug-in's own assembly.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
        }

        /// <summary>
        /// Ego.Tick runs every frame, with or without a player; only the key handling below needs a
        /// hovered Pedestal.
        /// </summary>
        void Update()
        {
            Ego.Tick();
            if (!Headless) Hologram.Pulse();

            var player = Player.m_localPlayer;
            var hover = player != null ? player.GetHoverObject() : null;
            // GetComponentInParent also finds the Pedestal when the hovered object is one of its
            // children.
            var ped = hover != null ? hover.GetComponentInParent<Pedestal>() : null;
            if (ped == null) return;

            // Each key is checked on its own, so several keys pressed in the same frame all act,
            // in this order.
            if (Input.GetKeyDown(BiggerKey.Value)) ped.RequestSize(1);
            if (Input.GetKeyDown(SmallerKey.Value)) ped.RequestSize(-1);
            if (Input.GetKeyDown(ColorKey.Value)) ped.RequestColor();
            // Either Shift key turns the trophy back (-1); without Shift it turns forward (+1).
            if (Input.GetKeyDown(TurnTrophyKey.Value))
                ped.RequestTrophyTurn(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -1 : 1);
        }
    }
}
