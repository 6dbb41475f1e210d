// Stand-in for 7 Days to Die (its Assembly-CSharp): only the members that the mods and the host call,
// doing plain work on an in-memory world that the host fills.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Every type here keeps its state in plain in-memory fields and lists that the host fills; nothing
/// is sent over a network or read from the game's own data, as it is in the game.
/// </summary>
public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
    public string Path;
}

public static class Log
{
    public static void Out(string _s) => Console.WriteLine("INF " + _s);
}

public static class GameObjectExtensions
{
    public static T GetOrAddComponent<T>(this GameObject _go) where T : Component, new() => _go.GetComponent<T>() ?? _go.AddComponent<T>();
}

public static class ModEvents
{
    public struct SPlayerSpawnedInWorldData
    {
        public int EntityId;
    }

    public struct SGameUpdateData
    {
    }

    public delegate void Handler<T>(ref T _data);

    public class ModEvent<T>
    {
        private readonly List<Handler<T>> handlers = new List<Handler<T>>();

        public void RegisterHandler(Handler<T> _handler) => handlers.Add(_handler);

        public void Invoke(ref T _data)
        {
            foreach (var h in handlers) h(ref _data);
        }
    }

    public static readonly ModEvent<SPlayerSpawnedInWorldData> PlayerSpawnedInWorld = new ModEvent<SPlayerSpawnedInWorldData>();
    public static readonly ModEvent<SGameUpdateData> GameUpdate = new ModEvent<SGameUpdateData>();
}

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : new()
{
    public static T Instance = new T();
}

public class ConnectionManager : SingletonMonoBehaviour<ConnectionManager>
{
    public bool IsServer = true;
}

public enum EChatType { Global }

public enum EMessageSender { Server }

public static class GeneratedTextManager
{
    public enum BbCodeSupportMode { Supported }
}

public class ClientInfo
{
    public int entityId;
}

public class GameManager
{
    public static GameManager Instance = new GameManager();
    public World World;

    /// <summary>
    /// Only the chat type and text are printed in this stub; client, sender, recipients and mode
    /// are ignored, whereas the game delivers the message to players.
    /// </summary>
    public void ChatMessageServer(ClientInfo _cInfo, EChatType _chatType, int _senderEntityId, string _msg, List<int> _recipientEntityIds, EMessageSender _msgSender, GeneratedTextManager.BbCodeSupportMode _bbMode)
    {
        Console.WriteLine($"Chat ({_chatType}): {_msg}");
    }
}

public class DictionaryList<TKey, TValue>
{
    public readonly List<TValue> list = new List<TValue>();
    public readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

    public void Add(TKey _key, TValue _value)
    {
        list.Add(_value);
        dict[_key] = _value;
    }
}

public struct Vector3i
{
    public int x, y, z;

    public Vector3i(int _x, int _y, int _z)
    {
        x = _x; y = _y; z = _z;
    }

    public Vector3 ToVector3() => new Vector3(x, y, z);
}

public static class BoundsUtils
{
    public static Bounds BoundsForMinMax(float mx, float my, float mz, float Mx, float My, float Mz) =>
        new Bounds(new Vector3((mx + Mx) / 2, (my + My) / 2, (mz + Mz) / 2), new Vector3(Mx - mx, My - my, Mz - mz));
}

public class World
{
    public readonly DictionaryList<int, EntityPlayer> Players = new DictionaryList<int, EntityPlayer>();
    public readonly List<Entity> Entities = new List<Entity>();
    public readonly ChunkCluster ChunkCache = new ChunkCluster();
    public float TerrainHeight;

    public static int toChunkXZ(int _v) => _v >> 4;

    public void AddEntity(Entity _e)
    {
        _e.entityId = Entities.Count == 0 ? 1 : Entities.Max(e => e.entityId) + 1;
        Entities.Add(_e);
        if (_e is EntityPlayer p) Players.Add(p.entityId, p);
    }

    public Entity GetEntity(int _id) => Entities.Find(e => e.entityId == _id);
    public EntityPlayerLocal GetPrimaryPlayer() => Players.list.OfType<EntityPlayerLocal>().FirstOrDefault();
    /// <summary>
    /// Every point has the same world-wide height in this stub, where the game reads the terrain at
    /// x and z.
    /// </summary>
    public float GetHeightAt(float _x, float _z) => TerrainHeight;
    public BiomeDefinition GetBiome(int _x, int _z) => ChunkCache.ChunkProvider.GetBiomeProvider().GetBiomeAt(_x, _z);
    public List<Entity> GetEntitiesInBounds(Entity _exclude, Bounds _bb) => Entities.FindAll(e => e != _exclude && _bb.Contains(e.position));

    public EntityPlayer GetClosestPlayer(Vector3 _pos, float _maxDistance, bool _isDead) =>
        Players.list.Where(p => p.IsDead() == _isDead && Vector3.Distance(p.position, _pos) <= _maxDistance)
            .OrderBy(p => Vector3.Distance(p.position, _pos)).FirstOrDefault();
}

public class ChunkCluster
{
    public readonly ChunkProvider ChunkProvider = new ChunkProvider();
}

public class ChunkProvider : IBiomeProvider
{
    public readonly DynamicPrefabDecorator Decorator = new DynamicPrefabDecorator();
    public readonly List<(BiomeDefinition biome, int x1, int z1, int x2, int z2)> Biomes = new List<(BiomeDefinition, int, int, int, int)>();

    public DynamicPrefabDecorator GetDynamicPrefabDecorator() => Decorator;
    public IBiomeProvider GetBiomeProvider() => this;
    public BiomeDefinition GetBiomeAt(int _x, int _z) => Biomes.Find(b => _x >= b.x1 && _x < b.x2 && _z >= b.z1 && _z < b.z2).biome;
}

public interface IBiomeProvider
{
    BiomeDefinition GetBiomeAt(int _x, int _z);
}

public class BiomeDefinition
{
    public string m_sBiomeName;
}

public static class WorldChunkCache
{
    public static long MakeChunkKey(int _x, int _z) => ((long)_z << 32) | (uint)_x;
}

public class DynamicPrefabDecorator
{
    public readonly List<PrefabInstance> POIs = new List<PrefabInstance>();

    public List<PrefabInstance> GetPOIPrefabs() => POIs;

    public PrefabInstance GetPrefabAtPosition(Vector3 _pos, bool _bIgnoreProps = true) => POIs.Find(p =>
        _pos.x >= p.boundingBoxPosition.x && _pos.x < p.boundingBoxPosition.x + p.boundingBoxSize.x &&
        _pos.z >= p.boundingBoxPosition.z && _pos.z < p.boundingBoxPosition.z + p.boundingBoxSize.z);
}

public class Prefab
{
    public int DifficultyTier;
    public List<SleeperVolume> SleeperVolumes = new List<SleeperVolume>();
}

public class PrefabInstance
{
    public string name;
    public Prefab prefab = new Prefab();
    public Vector3i boundingBoxPosition, boundingBoxSize;
    public List<SleeperVolume> sleeperVolumes => prefab.SleeperVolumes;

    public Bounds GetAABB() => new Bounds(boundingBoxPosition.ToVector3() + boundingBoxSize.ToVector3() * 0.5f, boundingBoxSize.ToVector3());
}

public class SleeperVolume
{
    public bool isQuestExclude, wasCleared;
    public int spawnCountMax;
    public Vector3i BoxMin, BoxMax;
    private bool isSpawned;

    public void Reset() => isSpawned = wasCleared = false;

    // The player has walked in: its sleepers spawn, once
    public void Spawn(World _world, EntityPlayer _player)
    {
        if (isSpawned) return;
        isSpawned = true;
        for (int i = 0; i < spawnCountMax; i++)
        {
            _world.AddEntity(new EntityEnemy { EntityName = "zombie", attackTarget = _player, position = (BoxMin.ToVector3() + BoxMax.ToVector3()) * 0.5f });
        }
    }
}

public class Entity
{
    public int entityId;
    public Vector3 position;
    public bool isEntityRemote;
    public bool dead;

    public Vector3 GetPosition() => position;
    public bool IsDead() => dead;
}

public class EntityAlive : Entity
{
    public string EntityName;
    public EntityAlive attackTarget;
    public readonly EntityBuffs Buffs = new EntityBuffs();

    public bool IsAlive() => !dead;
    public EntityAlive GetAttackTarget() => attackTarget;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEntityDeath()
    {
        GameManager.Instance.World.Entities.Remove(this);
    }
}

public class EntityEnemy : EntityAlive
{
}

public class EntityPlayer : EntityAlive
{
}

public class EntityPlayerLocal : EntityPlayer
{
    public readonly ChunkObserver ChunkObserver = new ChunkObserver();

    /// <summary>
    /// Empty body in this stub, unlike the game's per-frame update of the local player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnUpdateEntity()
    {
    }

    // Moves the player; the map chunks within 4 chunks of it count as discovered
    public void MoveTo(Vector3 _pos)
    {
        position = _pos;
        int cx = World.toChunkXZ((int)_pos.x), cz = World.toChunkXZ((int)_pos.z);
        for (int x = cx - 4; x <= cx + 4; x++)
            for (int z = cz - 4; z <= cz + 4; z++) ChunkObserver.mapDatabase.Add(WorldChunkCache.MakeChunkKey(x, z));
    }
}

public class ChunkObserver
{
    public readonly MapChunkDatabase mapDatabase = new MapChunkDatabase();
}

public class MapChunkDatabase : HashSet<long>
{
}

public enum CVarOperation { set }

public class EntityBuffs
{
    public readonly Dictionary<string, float> CVars = new Dictionary<string, float>();

    public float GetCustomVar(string _name) => CVars.TryGetValue(_name, out float v) ? v : 0f;
    /// <summary>
    /// The sync flag and the operation are ignored in this stub, so the value is always stored as
    /// given; the game applies the operation, such as add, and can sync the change to clients.
    /// </summary>
    public void SetCustomVar(string _name, float _value, bool _netSync = true, CVarOperation _op = CVarOperation.set) => CVars[_name] = _value;
}

public class NavObjectMapSettings
{
    public string SpriteName;
}

public class NavObjectClass
{
    public static List<NavObjectClass> NavObjectClassList = new List<NavObjectClass>();
    public string NavObjectClassName;
    public NavObjectMapSettings MapSettings;
}

public class NavObject
{
    public string name;
    public bool UseOverrideColor;
    public Color OverrideColor;
    public int ExtraData;
    public NavObjectClass NavObjectClass;
    public Vector3 TrackedPosition;
}

public class NavObjectManager
{
    public static NavObjectManager Instance = new NavObjectManager();
    public readonly List<NavObject> NavObjectList = new List<NavObject>();

    // No class of that name, no marker
    public NavObject RegisterNavObject(string _className, Vector3 _pos, string _name = "", bool _hiddenOnCompass = false, int _entityId = -1, Entity _owner = null)
    {
        // The compass flag, entity id and owner are ignored in this stub; only the class, position
        // and name are kept.
        var navClass = NavObjectClass.NavObjectClassList.Find(c => c.NavObjectClassName == _className);
        if (navClass == null) return null;
        var nav = new NavObject { name = _name, NavObjectClass = navClass, TrackedPosition = _pos };
        NavObjectList.Add(nav);
        return nav;
    }

    public void UnRegisterNavObject(NavObject _nav) => NavObjectList.Remove(_nav);

    // A marker stands on the 2D map: it is matched by x and z
    public void UnRegisterNavObjectByPosition(Vector3 _pos, string _className) =>
        NavObjectList.RemoveAll(n => n.NavObjectClass.NavObjectClassName == _className && Math.Abs(n.TrackedPosition.x - _pos.x) < 1f && Math.Abs(n.TrackedPosition.z - _pos.z) < 1f);
}

public static class Localization
{
    public static readonly Dictionary<string, string> Entries = new Dictionary<string, string>();

    /// <summary>
    /// The case-insensitive flag is ignored in this stub, so keys always match exactly.
    /// </summary>
    public static bool Exists(string _key, bool _caseInsensitive = false) => Entries.ContainsKey(_key);
    public static string Get(string _key, bool _caseInsensitive = false) => Entries.TryGetValue(_key, out string v) ? v : _key;
}

public struct CommandSenderInfo
{
    public ClientInfo RemoteClientInfo;
}

public abstract class ConsoleCmdAbstract
{
    public abstract string[] getCommands();
    public abstract string getDescription();
    public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);
}

public class SdtdConsole
{
    public static SdtdConsole Instance = new SdtdConsole();

    public void Output(string _line) => Console.WriteLine(_line);
}

public class QuestJournal
{
    public EntityPlayerLocal OwnerPlayer;
}

public class Quest
{
    public enum PositionDataTypes { BoundsPosition, BoundsSize }

    public bool RallyMarkerActivated;
    public QuestJournal OwnerJournal;
    public readonly Dictionary<PositionDataTypes, Vector3> PositionData = new Dictionary<PositionDataTypes, Vector3>();

    public bool GetPositionData(ref Vector3 _pos, PositionDataTypes _type) => PositionData.TryGetValue(_type, out _pos);
}

public class ObjectiveRallyPoint
{
    public Quest OwnerQuest;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RallyPointActivate()
    {
        // The quest starts: its POI's sleeper volumes are reset
        OwnerQuest.RallyMarkerActivated = true;
        Vector3 pos = default, size = default;
        OwnerQuest.GetPositionData(ref pos, Quest.PositionDataTypes.BoundsPosition);
        OwnerQuest.GetPositionData(ref size, Quest.PositionDataTypes.BoundsSize);
        var poi = GameManager.Instance.World.ChunkCache.ChunkProvider.Decorator.GetPrefabAtPosition(pos + size * 0.5f);
        poi?.sleeperVolumes.ForEach(v => v.Reset());
    }
}
