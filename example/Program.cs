// Plays the loader's and the game's part: loads the plugin, spawns one enemy and has a player
// shoot it. Arguments: GUIDs of other loaded plugins, then shots as LIMB:DAMAGE.
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Enemies;
using Player;
using SNetwork;
using UnityEngine;

foreach (var guid in args.Where(arg => !arg.Contains(':')))
    IL2CPPChainloader.Instance.Plugins[guid] = new PluginInfo();

new OldTumorDamage.Plugin().Load();

var allocator = new EnemyAllocator();
allocator.SpawnEnemy(0, null, default, default, default);
var enemy = allocator.m_spawnedEnemyAgent.Damage;

var source = new pAgent();
source.Set(new GameObject().AddComponent<PlayerAgent>());

foreach (var shot in args.Where(arg => arg.Contains(':')))
{
    var parts = shot.Split(':');
    var data = new pBulletDamageData { source = source, limbID = byte.Parse(parts[0]) };
    data.damage.Set(float.Parse(parts[1]), enemy.HealthMax);
    enemy.ReceiveBulletDamage(data);

    var line = $"shot {shot}: enemy health {enemy.Health}";
    if (enemy.DamageLimbs[data.limbID] is Dam_EnemyDamageLimb_Custom growth)
        line += $", growth health {growth.m_health}";
    Console.WriteLine(line);
}
