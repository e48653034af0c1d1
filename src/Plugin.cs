using BepInEx;
using HarmonyLib;
using SNetwork;
using Enemies;
using Agents;
using Player;
using BepInEx.Unity.IL2CPP.Utils;
using UnityEngine;
using AIGraph;
using BepInEx.Configuration;
using System.IO;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using BepInEx.Bootstrap;


namespace OldTumorDamage
{
    [BepInPlugin("OldTumorDamage", "OldTumorDamage", "0.0.7")]
    public class Plugin : BasePlugin

    {
        /// <summary>
        /// Read by the bullet-damage prefix to pick a rule. Load sets it before any patch is
        /// applied, so it never changes while hits are processed.
        /// </summary>
        public static bool _oldDamage;
        public override void Load()
        {
            // get config
            var Config = new ConfigFile(Path.Combine(BepInEx.Paths.ConfigPath, "OldTumorDamage.cfg"), true);
            // config values and descriptions
            var UseOldDamageModel = Config.Bind<bool>("General", "Use_Old_Damage_Model", false,
                "Use the pre-R8 damage model? (damaged tumor can be inflicted up to MaxHealth worth of damage");

            // load config values
            _oldDamage = UseOldDamageModel.Value;

            // harmony
            var harmony = new Harmony("OldTumorDamage");
            // Only the harmony.Patch calls below hook methods, so these lookups by name decide
            // what gets patched. The HarmonyPatch attributes on the nested classes are not used by
            // those calls.
            var SpawnEnemyMethod = typeof(EnemyAllocator).GetMethod("SpawnEnemy");
            var ReceiveBulletDamageMethod = typeof(Dam_EnemyDamageBase).GetMethod("ReceiveBulletDamage");
            var SpawnEnemyPostfix = typeof(SpawnEnemyPatch).GetMethod(nameof(SpawnEnemyPatch.Postfix));
            var ReceiveBulletDamagePrefix = typeof(ReceiveBulletDamagePatch).GetMethod(nameof(ReceiveBulletDamagePatch.Prefix));
            
            // print config to console
            UnityEngine.Debug.Log($"OldTumorDamage configuration old tumor damage: {UseOldDamageModel.Value}");

            // check whether Endskill.EndskApi is loaded by the IL2CPP chainloader
            bool EndskApiInstalled = IL2CPPChainloader.Instance.Plugins.TryGetValue("Endskill.EndskApi", out _);
            
            // only patch ReceiveBulletDamage if Endskill.EndskApi is not present
            if (EndskApiInstalled == false)
            {
                // The prefix is hooked only when Endskill.EndskApi is not loaded. With that plugin
                // present, neither damage rule is applied.
                harmony.Patch(ReceiveBulletDamageMethod, prefix: new HarmonyMethod(ReceiveBulletDamagePrefix));
                Debug.Log("we have patched receivebulletdamage, Endskill.EndskApi is absent");
            }

     
            // don't do the patch if we are using Old damage model
            if (UseOldDamageModel.Value == false)
            {
                // Per-limb clamping is the new rule. With the old model it stays off, so only the
                // prefix cap at full health limits a hit.
                harmony.Patch(SpawnEnemyMethod, postfix: new HarmonyMethod(SpawnEnemyPostfix));

            }

            // report whether the SpawnEnemy patch was applied
            if (UseOldDamageModel.Value == false)
            {
                Debug.Log("OldTumorDamage: patched SpawnEnemy, tumor damage clamping applied");
            }

            if (UseOldDamageModel.Value == true)
            {
                Debug.Log("OldTumorDamage: we are not patching SpawnEnemy tumor damage clamping due to old damage model");
            }

            // warn if the old damage model is used together with Endskill.EndskApi
            // Here ReceiveBulletDamage was skipped because of Endskill.EndskApi, and SpawnEnemy
            // was skipped because of the old model, so nothing is patched.
            if (EndskApiInstalled == true && UseOldDamageModel.Value == true)
            {
                Debug.Log($"THIS MOD IS DISABLED DUE TO OLD DAMAGE MODEL AND GTFUCKINGXP PRESENT");

            }

        }


        [HarmonyPatch(typeof(EnemyAllocator), nameof(EnemyAllocator.SpawnEnemy))]
        internal class SpawnEnemyPatch
        {
            /// <summary>
            /// Runs after the game spawns an enemy, so m_spawnedEnemyAgent refers to the enemy just
            /// created.
            /// </summary>
            [HarmonyPostfix]
            public static void Postfix(EnemyAllocator __instance, uint persistantID, AIG_CourseNode courseNode, AgentMode mode, Vector3 position, Quaternion rotation, EnemyGroup group = null, int placementIndex = -1)
            {



                // get all limbs
                var limbs = __instance.m_spawnedEnemyAgent.gameObject.GetComponentsInChildren<Dam_EnemyDamageLimb_Custom>();

                // check if not null
                if (limbs != null)
                {
                    // loop through all limbs and enable damage limb clamping
                    foreach (var limb in limbs)
                    {
                        // enable damage limb clamping
                        limb.m_clampDamageToLimbHealth = true;
                    }
                }
            }
        }

        // patch into ReceiveBulletDamage
        [HarmonyPatch(typeof(Dam_EnemyDamageBase), nameof(Dam_EnemyDamageBase.ReceiveBulletDamage))]
        internal class ReceiveBulletDamagePatch
        {
            /// <summary>
            /// Always returns true, so the game's own ReceiveBulletDamage still runs. It receives
            /// data by ref, with any new damage value set here.
            /// </summary>
            [HarmonyPrefix]
            public static bool Prefix(Dam_EnemyDamageBase __instance, ref pBulletDamageData data)
            {

                // get source agent
                Agent sourceAgent = null;
                // sourceAgent stays null if the source cannot be resolved, and then the hit is
                // left unchanged.
                data.source.TryGet(ref sourceAgent);
                
                // check if agent was player, and check if a limb above 0 was hit
                if (sourceAgent != null && sourceAgent.TryCast<PlayerAgent>() != null && data.limbID > 0)
                {

                    // get tumor limb
                    Dam_EnemyDamageLimb hitLimb = __instance.DamageLimbs[data.limbID];

                    // check if the limb was successfully cast to custom class
                    var limb = hitLimb.TryCast<Dam_EnemyDamageLimb_Custom>();
                    // Only custom limbs expose m_health and m_healthMax, so other limbs keep their
                    // damage as it came.
                    if (limb != null)
                    {

                        // get the damage dealt by player in raw form
                        float damage = data.damage.Get(__instance.HealthMax);
                        // offset by agent modifiers to tumor and normalize damage
                        float resistedDamage = AgentModifierManager.ApplyModifier(__instance.Owner, AgentModifier.ProjectileResistance, damage);

                        // Ratio of damage after modifiers to raw damage. For example, raw 10 that
                        // resists down to 8 gives 0.8. Dividing by it turns a target amount back
                        // into raw damage.
                        float NormalizingFactor = resistedDamage / damage;

                        // get tumor health
                        float health = limb.m_health;


                        // damage dealt is higher than tumor remaining health, and we aren't using old damage model
                        if (resistedDamage > health && _oldDamage == false)
                        {

                            // set the damage so that tumors can never receive more than their remaining health in damage
                            data.damage.Set(health / NormalizingFactor + (1.52590219E-05f * __instance.HealthMax), __instance.HealthMax);

                            // Remaining health 4 with factor 0.8 gives raw 4 / 0.8 = 5, plus a
                            // small fraction of HealthMax. After modifiers, this is just over the
                            // remaining health, so the hit still finishes the growth.
                            Debug.Log("capped damage to enemy tumor remaining health");


                        }

                        
                        // damage dealt is higher than tumor remaining health, and we are using old damage model
                        if (resistedDamage > health  && _oldDamage == true )
                        {
                            
                            // cap damage at the tumor health maximum to simulate old damage model
                            if (resistedDamage > limb.m_healthMax)
                            {
                                
                                // Reached only when the hit exceeds the growth's full health. A
                                // hit above remaining health but within full health keeps its
                                // value.
                                data.damage.Set(limb.m_healthMax / NormalizingFactor, __instance.HealthMax);

                            }

                            // When the cap above did not apply, this logs the unchanged damage.
                            Debug.Log($"applied {data.damage.Get(__instance.HealthMax)} instead of {resistedDamage} to tumor due to old damage model");


                        }

                    }

                }
            

                // always do vanilla ReceiveBulletDamage
                return true;
            }

            


        }

    }


}
