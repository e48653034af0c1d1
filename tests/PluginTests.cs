using Agents;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Enemies;
using HarmonyLib;
using OldTumorDamage;
using Player;
using SNetwork;
using UnityEngine;
using Xunit;

// Harmony's patches, the loader's plugin list and the console are process-wide: one class, run in order.
public class PluginTests : IDisposable
{
    readonly StringWriter log = new();

    public PluginTests()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(log);
    }

    public void Dispose()
    {
        new Harmony("OldTumorDamage").UnpatchAll("OldTumorDamage");
        IL2CPPChainloader.Instance.Plugins.Clear();
        Directory.Delete(Paths.ConfigPath, true);
    }

    static void Load(bool oldModel, params string[] plugins)
    {
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "OldTumorDamage.cfg"), $"[General]\nUse_Old_Damage_Model = {oldModel}\n");
        foreach (var guid in plugins) IL2CPPChainloader.Instance.Plugins[guid] = new PluginInfo();
        new Plugin().Load();
    }

    static Dam_EnemyDamageBase Spawn()
    {
        var allocator = new EnemyAllocator();
        allocator.SpawnEnemy(0, null, default, default, default);
        return allocator.m_spawnedEnemyAgent.Damage;
    }

    static float Shoot(Dam_EnemyDamageBase enemy, byte limb, float damage, Agent shooter = null)
    {
        var data = new pBulletDamageData { limbID = limb };
        data.source.Set(shooter ?? new GameObject().AddComponent<PlayerAgent>());
        data.damage.Set(damage, enemy.HealthMax);
        enemy.ReceiveBulletDamage(data);
        return enemy.DamageLimbs[limb] is Dam_EnemyDamageLimb_Custom growth ? growth.m_health : enemy.Health;
    }

    [Fact]
    public void LoadWritesTheDefaultSettingAndHooksBothMethods()
    {
        new Plugin().Load();

        Assert.Contains("Use_Old_Damage_Model = false", File.ReadAllText(Path.Combine(Paths.ConfigPath, "OldTumorDamage.cfg")));
        Assert.Contains("old tumor damage: False", log.ToString());
        Assert.Single(Harmony.GetPatchInfo(typeof(EnemyAllocator).GetMethod("SpawnEnemy")).Postfixes);
        Assert.Single(Harmony.GetPatchInfo(typeof(Dam_EnemyDamageBase).GetMethod("ReceiveBulletDamage")).Prefixes);
    }

    [Fact]
    public void NewModelClampsGrowthsAndCapsHitsAtRemainingHealth()
    {
        Load(false);
        var enemy = Spawn();

        Assert.All(enemy.DamageLimbs.OfType<Dam_EnemyDamageLimb_Custom>(), growth => Assert.True(growth.m_clampDamageToLimbHealth));
        Assert.Equal(15, Shoot(enemy, 1, 5), 2);
        Assert.Equal(0, Shoot(enemy, 1, 30), 2);
        Assert.Equal(80, enemy.Health, 2);
        Assert.Contains("capped damage to enemy tumor remaining health", log.ToString());
    }

    [Fact]
    public void OldModelKeepsHitsUpToFullHealthAndCapsAboveIt()
    {
        Load(true);
        var enemy = Spawn();

        Assert.False(((Dam_EnemyDamageLimb_Custom)enemy.DamageLimbs[1]).m_clampDamageToLimbHealth);
        Assert.Equal(15, Shoot(enemy, 1, 5), 2);
        Assert.Equal(-3, Shoot(enemy, 1, 18), 2);
        Assert.Equal(0, Shoot(enemy, 2, 80), 2);
        Assert.Equal(57, enemy.Health, 2);
        Assert.Contains("applied 20 instead of 80", log.ToString());
    }

    [Fact]
    public void WithEndskApiAndOldModelNothingIsHookedAndItSaysSo()
    {
        Load(true, "Endskill.EndskApi");

        Assert.Contains("THIS MOD IS DISABLED", log.ToString());
        // Unhooked, the old model's cap at full health doesn't apply.
        Assert.Equal(-60, Shoot(Spawn(), 1, 80), 2);
    }

    [Fact]
    public void BodyHitsNonPlayerHitsAndResistanceFollowTheRules()
    {
        Load(true);
        var enemy = Spawn();
        Assert.Equal(20, Shoot(enemy, 0, 80), 2);
        Assert.Equal(-20, Shoot(enemy, 1, 40, new GameObject().AddComponent<EnemyAgent>()), 2);

        // Resistance halves the hit: 36 does 18, within the growth's full health, so it is kept;
        // 80 does 40, above it, so it is cut to raw damage that does the full health once resisted.
        enemy = Spawn();
        enemy.Owner.ProjectileResistanceMultiplier = 0.5f;
        Assert.Equal(2, Shoot(enemy, 2, 36), 2);
        Assert.Equal(0, Shoot(enemy, 1, 80), 2);

        // In the new model the cap is raw damage that, once resisted, just finishes the growth.
        new Harmony("OldTumorDamage").UnpatchAll("OldTumorDamage");
        Load(false);
        enemy = Spawn();
        enemy.Owner.ProjectileResistanceMultiplier = 0.5f;
        ((Dam_EnemyDamageLimb_Custom)enemy.DamageLimbs[1]).m_clampDamageToLimbHealth = false;
        Assert.Equal(0, Shoot(enemy, 1, 60), 2);
    }
}
