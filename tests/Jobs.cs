// The jobs, one short test each, driven through the example's own commands as a player would type
// them, then the rules they rest on. One world for the whole run, as in the game.
using System;
using System.Diagnostics;
using System.Linq;
using BepInEx.Bootstrap;
using TrophyPedestal;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Jobs : IDisposable
{
    /// <summary>
    /// The static constructor runs once, before the first test instance, so every test shares one
    /// started world and plugin; the assembly attribute above keeps tests serial because they all
    /// touch that shared state.
    /// </summary>
    static Jobs() { Host.Start(); }

    // Each test starts with no pieces, the player at the origin with no effects, and the settings it may change at their defaults.
    public void Dispose()
    {
        // xUnit calls Dispose after every test, and tests address pieces by build order, so
        // clearing the list makes the next test's first build index 0 again.
        foreach (var go in Host.Pieces) UnityEngine.Object.Destroy(go);
        Host.Pieces.Clear();
        // Resets go through the same command path as the tests, so a test that changed a setting
        // cannot leak it into the next one.
        Run("move 0 0", "set Hologram ShowGear true", "set Hologram Animate true", "set Hologram FitSize 1", "set Ego EgoEnabled true", "set Ego EgoOnlyOwn false");
        // An ego effect lasts far longer than a test, so it is cleared directly rather than waited
        // out.
        Player.m_localPlayer.GetSEMan().GetStatusEffects().Clear();
    }

    /// <summary>
    /// Each line's output is concatenated in order, which lets tests compare or search the whole
    /// reply at once.
    /// </summary>
    static string Run(params string[] lines) => string.Concat(lines.Select(Host.Run));
    static Pedestal Ped(int n) => Host.Pieces[n].GetComponent<Pedestal>();
    /// <summary>
    /// The take test expects null here once the hologram child is gone.
    /// </summary>
    static Transform Holo(int n) => Host.Pieces[n].transform.Find("BrilaraHologram");
    static Material Mat(int n) => Holo(n).gameObject.GetComponentsInChildren<Renderer>()[0].sharedMaterials[0];
    /// <summary>
    /// The glow may not exist, so a missing child gives null instead of throwing.
    /// </summary>
    static Light Glow(int n) => Host.Pieces[n].transform.Find("BrilaraHologramGlow")?.GetComponent<Light>();

    [Fact]
    public void Load_FindsThePluginPatchesAndThePedestalCanBeBuilt()
    {
        // Single throws unless exactly one plugin was loaded, so this also fails on duplicate
        // loading.
        Assert.IsType<Plugin>(Chainloader.Plugins.Single());
        Assert.Contains(ZNetScene.instance.GetPrefab("BrilaraPedestal"), ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);

        Assert.Equal("built 0 BrilaraPedestal\n", Run("build BrilaraPedestal 0 0"));
        var go = Host.Pieces[0];
        Assert.True(Ped(0).Valid);
        Assert.NotNull(go.GetComponent<Piece>());
        Assert.Equal(PedestalPiece.TrophyY, go.GetComponent<ItemStand>().m_attachOther.localPosition.y);
        Assert.Contains(Ped(0), Pedestal.All);
    }

    [Fact]
    public void Hologram_ShowsAStrippedSeeThroughCreatureAboveTheTrophyUntilItIsTaken()
    {
        Run("build BrilaraPedestal 0 0", "hang 0 TrophyBoar", "wait 1");
        string show = Run("show");
        // For the boar at FitSize 1 the scale is 1/1.28, about 0.781; the FitSize test below
        // expects 2/1.28 at FitSize 2, so scale grows in proportion to FitSize.
        Assert.Contains("hologram Boar scale 0.781", show);
        Assert.Contains("renderers 1 left 0", show);
        Assert.Equal(3100, Mat(0).renderQueue);
        Assert.True(Mat(0).color.a < 1f);
        // The hologram floats at the trophy height plus HoverHeight, allowed to be up to 0.041 off
        // either way.
        Assert.InRange(Holo(0).localPosition.y, PedestalPiece.TrophyY + Plugin.HoverHeight.Value - 0.041f, PedestalPiece.TrophyY + Plugin.HoverHeight.Value + 0.041f);

        float yaw = Host.Yaw(Holo(0).localRotation);
        Run("wait 0.5");
        // Half a second of spin adds SpinSpeed × 0.5 degrees, wrapped at 360, checked to one
        // decimal place.
        Assert.Equal((yaw + Plugin.SpinSpeed.Value * 0.5f) % 360f, Host.Yaw(Holo(0).localRotation), 1);

        Run("take 0", "wait 0.5");
        Assert.Null(Holo(0));
        Assert.Null(Glow(0));
    }

    [Fact]
    public void Gear_AHumanoidHoldsItsWeaponAndShield()
    {
        Run("build BrilaraPedestal 0 0", "hang 0 TrophySkeleton", "wait 1");
        string show = Run("show");
        Assert.Contains("hologram Skeleton scale 0.541 height", show);
        Assert.Contains("renderers 3 left 0", show);
        // The skeleton's sword and shield are expected under Hand_R and Hand_L, in that order.
        Assert.Contains("gear Hand_R,Hand_L", show);
    }

    [Fact]
    public void Size_StepsThroughTheSizesAndHoldsAtBothEnds()
    {
        // hover 0 aims the following keys at pedestal 0; a Minus from the start must stay at index
        // 0, the lower end.
        Run("build BrilaraPedestal 0 0", "hang 0 TrophyBoar", "hover 0", "key Minus");
        Assert.Equal(0, Ped(0).SizeIndex);
        // Two more presses than there are sizes push past the top, which must hold at the last
        // index.
        for (int i = 0; i < Pedestal.Sizes.Length + 2; i++) Run("key Equals");
        Assert.Equal(Pedestal.Sizes.Length - 1, Ped(0).SizeIndex);
        Run("key Minus", "wait 0.5");
        // One step down from the top should give the second-to-last size as the hologram scale.
        Assert.Equal(Pedestal.Sizes[^2], Holo(0).localScale.x);
    }

    [Fact]
    public void Colour_CyclesTheTenColoursAndTheGlowFollows()
    {
        Run("build BrilaraPedestal 0 0", "hang 0 TrophyBoar", "hover 0", "key Backslash", "wait 0.5");
        // One Backslash moves from colour 0, the default, to colour 1, whose glow is expected as
        // (0.25, 0.5, 1).
        Assert.Equal(new Color(0.25f, 0.50f, 1.00f), Glow(0).color);
        // Nine more presses make ten in all, which wraps the ten colours back to index 0.
        for (int i = 0; i < 9; i++) Run("key Backslash");
        Run("wait 0.5");
        Assert.Equal(0, Ped(0).ColorIndex);
        var d = Plugin.DefaultColor.Value;
        // The glow takes the default colour's RGB but always full alpha.
        Assert.Equal(new Color(d.r, d.g, d.b, 1f), Glow(0).color);

        // Pulse breathes the opacity between 0.64 and 1 of the colour's own.
        float a = Mat(0).color.a;
        Run("wait 0.6");
        Assert.NotEqual(a, Mat(0).color.a);
        // The pulsed opacity must stay between 0.64 and 1 times the default colour's alpha.
        Assert.InRange(Mat(0).color.a, 0.64f * d.a - 0.001f, d.a + 0.001f);
    }

    [Fact]
    public void TrophyTurn_TurnsByTheStepBothWaysAndWraps()
    {
        Run("build BrilaraPedestal 0 0", "hang 0 TrophyBoar", "hover 0", "key RightBracket");
        // One RightBracket turns the trophy's attach point to 15°.
        Assert.Equal(15f, Host.Yaw(Host.Pieces[0].GetComponent<ItemStand>().m_attachOther.rotation), 2);
        Run("key RightBracket shift", "key RightBracket shift");
        // With 15° steps there are 24 turns, indexed 0 to 23: starting at 1, two Shift presses
        // give 1 − 1 − 1 = −1, which wraps to 23, that is 345°.
        Assert.Equal(23, Ped(0).TrophyTurn);
        Assert.Equal(345f, Host.Yaw(Host.Pieces[0].GetComponent<ItemStand>().m_attachOther.rotation), 2);
    }

    [Fact]
    public void HoverText_ListsTheKeysOnAPedestalAndLeavesAPlainStandAlone()
    {
        Run("build BrilaraPedestal 0 0", "build itemstandh 3 0");
        // A plain item stand keeps its own text, untouched by the plugin.
        Assert.Equal("Item stand\n[E] Hang an item\n", Run("hover 1"));
        string empty = Run("hover 0");
        Assert.Contains("[<color=yellow><b>+</b></color>/<color=yellow><b>-</b></color>] Size: Auto (1 m)", empty);
        Assert.Contains("[<color=yellow><b>Backslash</b></color>] Color: Default", empty);
        // With no trophy hung, the turn line is left out.
        Assert.DoesNotContain("Turn trophy", empty);

        Run("hang 0 TrophyBoar", "wait 0.5", "key Equals", "key Equals");
        string full = Run("hover 0");
        Assert.Contains("Hologram: <color=#7fdcff>Boar</color>", full);
        // Two Equals presses from Auto are expected to reach 10% of real size.
        Assert.Contains("Size: 10% of real size (0.1 m tall)", full);
        Assert.Contains("[<color=yellow><b>RightBracket</b></color>] Turn trophy (0°, hold Shift to turn back)", full);
    }

    [Fact]
    public void Ego_BoostsNearTrophiesHoldsWhileInRangeAndRunsOutAfterLeaving()
    {
        Run("build BrilaraPedestal 0 0", "build BrilaraPedestal 2 0", "build BrilaraPedestal 4 0");
        // Eikthyr's trophy makes no hologram, since no creature drops it, yet it still counts, so
        // all three pedestals add to the count.
        Run("hang 0 TrophyBoar", "hang 1 TrophySkeleton", "hang 2 TrophyEikthyr", "wait 3");
        var ego = Player.m_localPlayer.GetSEMan().GetStatusEffects().Single();
        Assert.Equal(300f, ego.m_ttl);
        // A fresh effect has run at most 1.1 s, so it must have been renewed shortly before.
        Assert.InRange(ego.m_time, 0f, 1.1f);
        string show = Run("show");
        Assert.Contains("Damage: <color=orange>+25%</color> | Stamina regen: <color=orange>+50%</color> | Trophies nearby: <color=orange>3</color>", show);
        // The expected reply shows a 25% boost turning a 100 hit into 125 and a 50% boost turning
        // stamina regen 10 into 15.
        Assert.Contains("hit 100 -> 125, stamina regen 10 -> 15", show);

        // Moving 100 m away stops the renewals, so the effect's time keeps running toward its 300
        // s.
        Run("move 100 0", "wait 295");
        Assert.InRange(ego.m_time, 295f, 296.2f);
        // Another 6 s takes it past 300 s, after which no effect should remain.
        Run("wait 6");
        Assert.DoesNotContain("effect", Run("show"));
    }

    [Fact]
    public void VisualSettings_RebuildEveryHologramOrApplyLive()
    {
        Run("build BrilaraPedestal 0 0", "hang 0 TrophyBoar", "wait 0.5");
        var before = Holo(0);
        int revision = Plugin.VisualRevision;
        Run("set Hologram Animate false", "wait 0.5");
        // Changing Animate counts as one visual revision and rebuilds the hologram as a new
        // object.
        Assert.Equal(revision + 1, Plugin.VisualRevision);
        Assert.NotSame(before, Holo(0));
        Assert.Contains("animator 0.0", Run("show"));

        before = Holo(0);
        Run("set Hologram FitSize 2", "wait 0.1");
        // FitSize applies live on the same hologram, with no rebuild.
        Assert.Same(before, Holo(0));
        Assert.Equal(2f / 1.28f, Holo(0).localScale.x, 3);
    }

    [Fact]
    public void Headless_StartedWithNoGraphicsBuildsNoHologram()
    {
        // A separate process is needed because the graphics switch is read at start-up; the
        // commands go in on standard input, which is closed so the run can end.
        var run = Process.Start(new ProcessStartInfo("dotnet", "Example.dll -nographics")
            { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true });
        run.StandardInput.Write("build BrilaraPedestal 0 0\nhang 0 TrophyBoar\nwait 1\nshow\n");
        run.StandardInput.Close();
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        Assert.Contains("0 BrilaraPedestal(Clone) creator 1 item TrophyBoar mount 0\n  hologram none", output);
    }

    // ---- the rules the jobs rest on ------------------------------------

    [Fact]
    public void TrophyMap_NoCreatureForATrophyNobodyDropsOrAnItemThatIsNoTrophy()
    {
        Run("build BrilaraPedestal 0 0", "build BrilaraPedestal 3 0", "hang 0 TrophyEikthyr", "hang 1 RawMeat", "wait 0.5");
        // Splitting on the text and subtracting one counts its occurrences; both pedestals must
        // show no hologram.
        Assert.Equal(2, Run("show").Split("hologram none").Length - 1);
        Assert.Contains("No creature found for this trophy", Run("hover 0"));
        Assert.Contains("No creature found for this trophy", Run("hover 1"));
    }

    [Fact]
    public void Ego_CountsOnlyTrophiedPedestalsInRangeOwnOnesWithOnlyOwnAndNothingWhenOff()
    {
        // Pedestal 0 gets an extra build argument; pedestal 1 has no trophy and pedestal 2 at 30 m
        // is too far away, so pedestal 0 is the only one that can count.
        Run("build BrilaraPedestal 0 0 2", "build BrilaraPedestal 3 0", "build BrilaraPedestal 30 0", "hang 0 TrophyBoar", "hang 2 TrophyBoar");
        Run("set Ego EgoOnlyOwn true", "wait 1.1");
        // Under EgoOnlyOwn pedestal 0 drops out, so with the extra build argument it does not
        // count as the player's own, and no effect is given.
        Assert.DoesNotContain("effect", Run("show"));
        Run("set Ego EgoOnlyOwn false", "wait 1.1");
        Assert.Contains("Trophies nearby: <color=orange>1</color>", Run("show"));

        // The effect from the step before would outlast this check, so it is removed first.
        Player.m_localPlayer.GetSEMan().GetStatusEffects().Clear();
        Run("set Ego EgoEnabled false", "wait 1.1");
        Assert.DoesNotContain("effect", Run("show"));
    }
}
