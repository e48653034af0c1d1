// Stand-in for the game's own classes that the plugin hooks and reads: an enemy with a body and
// two growths, and the damage a bullet does to it.
using AIGraph;
using Agents;
using SNetwork;
using UnityEngine;

namespace SNetwork
{
    // A value sent as 16 bits of a maximum.
    public struct UFloat16
    {
        ushort internalValue;

        public void Set(float value, float max) => internalValue = (ushort)(Math.Clamp(value / max, 0, 1) * ushort.MaxValue);

        public float Get(float max) => internalValue / (float)ushort.MaxValue * max;
    }

    // The agent that fired.
    public struct pAgent
    {
        Agent agent;

        public void Set(Agent agent) => this.agent = agent;

        public bool TryGet(ref Agent agent)
        {
            agent = this.agent;
            return agent != null;
        }
    }
}

namespace AIGraph
{
    public class AIG_CourseNode { }
}

namespace Agents
{
    public class Agent : MonoBehaviour
    {
        public float ProjectileResistanceMultiplier = 1;
    }

    public enum AgentMode { }

    public enum AgentModifier { ProjectileResistance }

    public static class AgentModifierManager
    {
        public static float ApplyModifier(Agent agent, AgentModifier modifier, float value) => value * agent.ProjectileResistanceMultiplier;
    }
}

namespace Player
{
    public class PlayerAgent : Agent { }
}

namespace Enemies
{
    public class EnemyAgent : Agent
    {
        public Dam_EnemyDamageBase Damage;
    }

    public class EnemyGroup { }

    public class EnemyAllocator
    {
        public EnemyAgent m_spawnedEnemyAgent;

        public void SpawnEnemy(uint persistantID, AIG_CourseNode courseNode, AgentMode mode, Vector3 position, Quaternion rotation, EnemyGroup group = null, int placementIndex = -1)
        {
            var enemy = new GameObject();
            m_spawnedEnemyAgent = enemy.AddComponent<EnemyAgent>();
            var damage = m_spawnedEnemyAgent.Damage = enemy.AddComponent<Dam_EnemyDamageBase>();
            damage.Owner = m_spawnedEnemyAgent;
            damage.DamageLimbs = new[] { Limb<Dam_EnemyDamageLimb>(), Growth(), Growth() };

            T Limb<T>() where T : Dam_EnemyDamageLimb, new()
            {
                var limb = new GameObject();
                enemy.children.Add(limb);
                return limb.AddComponent<T>();
            }

            Dam_EnemyDamageLimb Growth()
            {
                var growth = Limb<Dam_EnemyDamageLimb_Custom>();
                growth.m_health = growth.m_healthMax = 20;
                return growth;
            }
        }
    }

    public struct pBulletDamageData
    {
        public pAgent source;
        public UFloat16 damage;
        public byte limbID;
    }

    public class Dam_EnemyDamageLimb : MonoBehaviour { }

    public class Dam_EnemyDamageLimb_Custom : Dam_EnemyDamageLimb
    {
        public bool m_clampDamageToLimbHealth;
        public float m_health, m_healthMax;
    }

    public class Dam_EnemyDamageBase : MonoBehaviour
    {
        public float HealthMax = 100, Health = 100;
        public EnemyAgent Owner;
        public Dam_EnemyDamageLimb[] DamageLimbs;

        public void ReceiveBulletDamage(pBulletDamageData data)
        {
            var damage = AgentModifierManager.ApplyModifier(Owner, AgentModifier.ProjectileResistance, data.damage.Get(HealthMax));
            if (DamageLimbs[data.limbID] is Dam_EnemyDamageLimb_Custom growth)
            {
                if (growth.m_clampDamageToLimbHealth) damage = Math.Min(damage, growth.m_health);
                growth.m_health -= damage;
            }
            Health -= damage;
        }
    }
}
