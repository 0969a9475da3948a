using UnityEngine;

namespace TrophyPedestal
{
    // ====================================================================
    //  Trophies reminding <player> who's boss.
    //  Stand near enough trophies and you get a status that boosts your
    //  damage and stamina regen for a while. The whole "ego" thing.
    // ====================================================================

    public class EgoEffect : StatusEffect
    {
        public int Pedestals;             // trophies counted when it was applied (for the tooltip)

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // EgoDamage is a percentage: 25 scales every damage type of the hit by 1.25, and 0
            // leaves it as it is.
            hitData.m_damage.Modify(1f + Plugin.EgoDamage.Value / 100f);
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            // Same percentage form as the damage bonus: 50 turns a regen of 10 into 15.
            staminaRegen *= 1f + Plugin.EgoStaminaRegen.Value / 100f;
        }

        public override string GetTooltipString()
        {
            return "Your trophies remind everyone how mighty you are.\n" +
                   string.Format("Damage: <color=orange>+{0:0.#}%</color>\n", Plugin.EgoDamage.Value) +
                   string.Format("Stamina regen: <color=orange>+{0:0.#}%</color>\n", Plugin.EgoStaminaRegen.Value) +
                   string.Format("Trophies nearby: <color=orange>{0}</color>", Pedestals);
        }
    }

    internal static class Ego
    {
        internal const string EffectName = "BrilaraEgo";
        /// <summary>
        /// Tick finds an applied boost by this hash, so it must come from the same name the
        /// template carries.
        /// </summary>
        static readonly int Hash = EffectName.GetStableHashCode();

        static EgoEffect _template;
        static float _next;

        // Once a second. Count the trophies around you and (re)apply the boost.
        internal static void Tick()
        {
            // At most one count per second. _next starts at 0, so the first call always runs.
            if (!Plugin.EgoEnabled.Value || Time.time < _next) return;
            _next = Time.time + 1f;

            var p = Player.m_localPlayer;
            if (p == null || p.IsDead()) return;

            int n = Count(p);
            if (n <= 0) return;   // let the old one run out instead of wiping it

            // Duration grows per pedestal up to a cap. For example, 2 min per pedestal and 3
            // pedestals with a 5 min cap gives min(6, 5) * 60 = 300 s.
            float sec = Mathf.Min(Plugin.EgoMinutesPerPedestal.Value * n, Plugin.EgoMaxMinutes.Value) * 60f;

            var sem = p.GetSEMan();
            var se = sem.GetStatusEffect(Hash) as EgoEffect;
            if (se == null)
            {
                // The boost is added only when none is active. If the add gives nothing back, this
                // tick changes nothing.
                se = sem.AddStatusEffect(Template(), false) as EgoEffect;
                if (se == null) return;
            }
            se.m_ttl = sec;   // setting both so it doesn't start over / duplicate
            // Elapsed time goes back to zero every second, so the boost stays at full length while
            // the player is in range. It only counts down after the player leaves.
            se.m_time = 0f;
            se.Pedestals = n;
        }

        static int Count(Player p)
        {
            float range = Plugin.EgoRange.Value;
            long me = p.GetPlayerID();
            var pos = p.transform.position;

            int n = 0;
            foreach (var ped in Pedestal.All)
            {
                if (ped == null || !ped.HasTrophy) continue;
                // Measured from the player's position to the pedestal's origin, in metres.
                if (Vector3.Distance(pos, ped.transform.position) > range) continue;
                // A pedestal without a Piece reports creator 0.
                if (Plugin.EgoOnlyOwn.Value && ped.Creator != me) continue;
                n++;
            }
            return n;
        }

        static EgoEffect Template()
        {
            // The template is built once and cached. If ObjectDB isn't ready at that moment, it
            // stays without an icon.
            if (_template != null) return _template;

            _template = ScriptableObject.CreateInstance<EgoEffect>();
            _template.name = EffectName;
            _template.m_name = "Ego";
            _template.m_category = EffectName;
            _template.m_startMessageType = MessageHud.MessageType.TopLeft;
            _template.m_startMessage = "Your trophies fill you with pride";
            // This is only a starting value. Tick overwrites the ttl on the applied effect each
            // time it runs.
            _template.m_ttl = 60f;

            // Borrow an icon so the HUD isn't blank.
            var trophy = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("TrophyEikthyr") : null;
            var drop = trophy != null ? trophy.GetComponent<ItemDrop>() : null;
            if (drop != null) _template.m_icon = drop.m_itemData.GetIcon();

            return _template;
        }
    }
}
