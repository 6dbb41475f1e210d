// The stand-in host: plays 7 Days to Die's part for the mods on the stand-in classes. It loads a world file
// and the Mods folder, spawns the players, then takes typed lines (README: "The stand-in host").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using KFCommonUtilityLib.KFAttached.Render;
using UnityEngine;

/// <summary>
/// Builds the in-memory world from the world file's biome and poi elements, then loads every mod
/// folder that holds ModInfo.xml, calling InitMod on each mod class and collecting every console
/// command class. Only after that are the players added, each raising PlayerSpawnedInWorld, so only
/// handlers registered during InitMod see those spawns. Each typed line is echoed after '&gt; ' and
/// then run either as a host command or as the mod console command that has a name matching it
/// case-insensitively.
/// </summary>
public static class Program
{
    private const float Step = 0.5f;
    private static World world;
    private static DynamicPrefabDecorator decorator;
    private static readonly List<Assembly> modAssemblies = new List<Assembly>();
    private static readonly List<ConsoleCmdAbstract> commands = new List<ConsoleCmdAbstract>();
    private static readonly List<XUiController> mapWindows = new List<XUiController>();
    private static readonly XUi xui = new XUi();
    private static bool mapOpen, mapInitDone;

    public static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var worldFile = XElement.Load(args[1]);
        LoadWorld(worldFile);
        foreach (string dir in Directory.GetDirectories(args[0]).Where(d => File.Exists(Path.Combine(d, "ModInfo.xml"))).OrderBy(d => d, StringComparer.Ordinal))
        {
            LoadMod(Path.GetFullPath(dir));
        }
        foreach (var p in worldFile.Elements("player")) SpawnPlayer(p);
        xui.playerUI.entityPlayer = world.GetPrimaryPlayer();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            RunLine(words, world.GetPrimaryPlayer());
        }
    }

    private static int Int(XElement e, string name) => (int)e.Attribute(name);
    private static Vector3i Vec(XElement e, string x, string y, string z) => new Vector3i(Int(e, x), Int(e, y), Int(e, z));

    private static void LoadWorld(XElement root)
    {
        world = GameManager.Instance.World = new World { TerrainHeight = (float?)root.Attribute("height") ?? 0f };
        ConnectionManager.Instance.IsServer = (bool?)root.Attribute("server") ?? true;
        decorator = world.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator();
        foreach (var b in root.Elements("biome"))
        {
            world.ChunkCache.ChunkProvider.Biomes.Add((new BiomeDefinition { m_sBiomeName = (string)b.Attribute("name") }, Int(b, "x1"), Int(b, "z1"), Int(b, "x2"), Int(b, "z2")));
        }
        foreach (var p in root.Elements("poi"))
        {
            var poi = new PrefabInstance { name = (string)p.Attribute("name"), boundingBoxPosition = Vec(p, "x", "y", "z"), boundingBoxSize = Vec(p, "sizex", "sizey", "sizez") };
            poi.prefab.DifficultyTier = Int(p, "tier");
            foreach (var v in p.Elements("sleepervolume"))
            {
                poi.prefab.SleeperVolumes.Add(new SleeperVolume { BoxMin = Vec(v, "x1", "y1", "z1"), BoxMax = Vec(v, "x2", "y2", "z2"), spawnCountMax = Int(v, "count"), isQuestExclude = (bool?)v.Attribute("questexclude") ?? false, wasCleared = (bool?)v.Attribute("cleared") ?? false });
            }
            decorator.POIs.Add(poi);
        }
    }

    private static void LoadMod(string dir)
    {
        var mod = new Mod { Path = dir };
        foreach (string dll in Directory.GetFiles(dir, "*.dll"))
        {
            var asm = Assembly.LoadFrom(dll);
            modAssemblies.Add(asm);
            foreach (var type in asm.GetTypes().Where(t => !t.IsAbstract))
            {
                if (typeof(IModApi).IsAssignableFrom(type)) ((IModApi)Activator.CreateInstance(type)).InitMod(mod);
                if (typeof(ConsoleCmdAbstract).IsAssignableFrom(type)) commands.Add((ConsoleCmdAbstract)Activator.CreateInstance(type));
            }
        }

        string config = Path.Combine(dir, "Config");
        if (File.Exists(Path.Combine(config, "navobjects.xml")))
        {
            foreach (var c in XElement.Load(Path.Combine(config, "navobjects.xml")).Descendants("navigation_class"))
            {
                NavObjectClass.NavObjectClassList.Add(new NavObjectClass { NavObjectClassName = (string)c.Attribute("name"), MapSettings = new NavObjectMapSettings { SpriteName = (string)c.Element("map_settings")?.Attribute("sprite_name") } });
            }
        }
        if (File.Exists(Path.Combine(config, "Localization.txt")))
        {
            foreach (string row in File.ReadAllLines(Path.Combine(config, "Localization.txt")).Skip(1).Where(r => r.Contains(',')))
            {
                string[] cells = row.Split(',', 2);
                Localization.Entries[cells[0]] = cells[1].Trim('"');
            }
        }
        if (File.Exists(Path.Combine(config, "XUi", "xui.xml")))
        {
            var windows = XElement.Load(Path.Combine(config, "XUi", "windows.xml")).Descendants("window").ToList();
            var appends = XElement.Load(Path.Combine(config, "XUi", "xui.xml")).Elements("append").Where(a => ((string)a.Attribute("xpath")).Contains("window_group[@name='map']"));
            foreach (var w in appends.Elements("window"))
            {
                mapWindows.Add(BuildView(windows.First(e => (string)e.Attribute("name") == (string)w.Attribute("name"))));
            }
        }
    }

    // A controller for each element: the class that its controller attribute names, else the element's own kind
    private static XUiController BuildView(XElement e)
    {
        string typeName = ((string)e.Attribute("controller"))?.Split(',')[0].Trim();
        XUiController c = typeName != null ? (XUiController)Activator.CreateInstance(modAssemblies.SelectMany(a => a.GetTypes()).First(t => t.FullName == typeName))
            : e.Name == "simplebutton" ? new XUiC_SimpleButton() : new XUiController();
        c.xui = xui;
        c.viewComponent = e.Name == "label" ? new XUiV_Label() : e.Name == "panel" ? new XUiV_Panel() : new XUiView();
        c.viewComponent.ID = (string)e.Attribute("name");
        foreach (var child in e.Elements()) c.Children.Add(BuildView(child));
        return c;
    }

    private static void SpawnPlayer(XElement p)
    {
        bool local = (bool?)p.Attribute("local") ?? false;
        EntityPlayer player = local ? new EntityPlayerLocal() : new EntityPlayer { isEntityRemote = true };
        player.EntityName = (string)p.Attribute("name");
        var pos = new Vector3(Int(p, "x"), world.TerrainHeight, Int(p, "z"));
        if (player is EntityPlayerLocal lp) lp.MoveTo(pos);
        else player.position = pos;
        foreach (var c in p.Elements("cvar")) player.Buffs.CVars[(string)c.Attribute("name")] = (float)c.Attribute("value");
        world.AddEntity(player);
        var data = new ModEvents.SPlayerSpawnedInWorldData { EntityId = player.entityId };
        ModEvents.PlayerSpawnedInWorld.Invoke(ref data);
    }

    private static IEnumerable<XUiController> Visible(XUiController c) =>
        c.viewComponent.IsVisible ? c.Children.SelectMany(Visible).Prepend(c) : Enumerable.Empty<XUiController>();

    private static void PrintMap()
    {
        foreach (var c in mapWindows.SelectMany(Visible))
        {
            if (c.viewComponent is XUiV_Label label) Console.WriteLine(label.Text.TrimEnd());
            else if (c is XUiC_SimpleButton) Console.WriteLine($"[{c.viewComponent.ID}]");
        }
    }

    private static void RunLine(string[] words, EntityPlayerLocal local)
    {
        switch (words[0])
        {
            case "help":
                foreach (var c in commands) Console.WriteLine($"{string.Join(", ", c.getCommands())}: {c.getDescription()}");
                break;
            case "tp":
                local.MoveTo(new Vector3(float.Parse(words[1]), world.TerrainHeight, float.Parse(words[2])));
                foreach (var v in decorator.POIs.SelectMany(p => p.sleeperVolumes))
                {
                    if (local.position.x >= v.BoxMin.x && local.position.x <= v.BoxMax.x && local.position.z >= v.BoxMin.z && local.position.z <= v.BoxMax.z) v.Spawn(world, local);
                }
                break;
            case "killall":
                foreach (var e in world.Entities.OfType<EntityEnemy>().Where(e => e.IsAlive()).ToList())
                {
                    e.dead = true;
                    e.OnEntityDeath();
                }
                break;
            case "wait":
                // Game time moves only in fixed half-second steps here, unlike the game's
                // frame-by-frame updates: 'wait 1' runs two steps, and 'wait 0.3' still runs one,
                // since the loop starts at t = 0.
                for (float t = 0f; t < float.Parse(words[1]); t += Step)
                {
                    Time.time += Step;
                    var update = new ModEvents.SGameUpdateData();
                    ModEvents.GameUpdate.Invoke(ref update);
                    local.OnUpdateEntity();
                    if (mapOpen) mapWindows.ForEach(w => w.Update(Step));
                }
                break;
            case "rally":
                var poi = decorator.GetPrefabAtPosition(local.position);
                if (poi == null)
                {
                    Console.WriteLine("No quest POI here.");
                    break;
                }
                var quest = new Quest { OwnerJournal = new QuestJournal { OwnerPlayer = local } };
                quest.PositionData[Quest.PositionDataTypes.BoundsPosition] = poi.boundingBoxPosition.ToVector3();
                quest.PositionData[Quest.PositionDataTypes.BoundsSize] = poi.boundingBoxSize.ToVector3();
                new ObjectiveRallyPoint { OwnerQuest = quest }.RallyPointActivate();
                break;
            case "markers":
                foreach (var n in NavObjectManager.Instance.NavObjectList)
                {
                    Console.WriteLine($"{n.NavObjectClass.NavObjectClassName} {n.TrackedPosition} \"{n.name}\" {(n.UseOverrideColor ? n.OverrideColor.ToString() : "-")} {n.NavObjectClass.MapSettings?.SpriteName}");
                }
                Console.WriteLine($"{NavObjectManager.Instance.NavObjectList.Count} markers");
                break;
            case "cvars":
                var player = words.Length > 1 ? world.Players.list.Find(p => p.EntityName == words[1]) : local;
                foreach (var kv in player?.Buffs.CVars.OrderBy(kv => kv.Key, StringComparer.Ordinal) ?? Enumerable.Empty<KeyValuePair<string, float>>())
                {
                    Console.WriteLine($"{kv.Key} = {kv.Value}");
                }
                break;
            case "map":
                mapOpen = words.Length == 1 || words[1] != "close";
                if (!mapOpen) break;
                if (!mapInitDone) mapWindows.ForEach(w => w.Init());
                mapInitDone = true;
                mapWindows.ForEach(w => w.OnOpen());
                PrintMap();
                break;
            case "click":
                var button = mapOpen ? mapWindows.SelectMany(Visible).OfType<XUiC_SimpleButton>().FirstOrDefault(b => b.viewComponent.ID == words.ElementAtOrDefault(1)) : null;
                if (button == null)
                {
                    Console.WriteLine("No such button on the open map.");
                    break;
                }
                button.Press();
                PrintMap();
                break;
            case "scope":
                var scope = new GameObject().AddComponent<MagnifyScope>();
                scope.OnEnable();
                Console.WriteLine("Scope camera components: " + string.Join(", ", scope.PipCamera.gameObject.components.Select(c => c.GetType().Name)));
                break;
            default:
                var cmd = commands.Find(c => c.getCommands().Any(n => n.Equals(words[0], StringComparison.OrdinalIgnoreCase)));
                if (cmd == null) Console.WriteLine($"Unknown command '{words[0]}'; 'help' lists the commands.");
                else cmd.Execute(words.Skip(1).ToList(), new CommandSenderInfo());
                break;
        }
    }
}
