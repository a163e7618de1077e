// The host's part, as the game and BepInEx play it: a board with two creatures, the plug-in
// loaded and its frames run, a click on a roll-mode icon, and one sequence file executed.
// Usage: dotnet run --project example -- example/<file>.json [Adv|Nor|Dis]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using ActionBlocks;
using BepInEx;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;
using ZenraTec;

if (args.Length < 1)
{
    Console.WriteLine("Usage: dotnet run --project example -- example/<file>.json [Adv|Nor|Dis]");
    return 1;
}

CampaignSessionManager.StatNames = new[] { "Str", "Dex", "Con", "Dmg" };
CreatureBoardAsset instigator = new CreatureBoardAsset(new Vector3(0, 0, 0), new CreatureStat(30, 30), new CreatureStat(16, 18), new CreatureStat(14, 14), new CreatureStat(12, 15), new CreatureStat(0, 0));
CreatureBoardAsset victim = new CreatureBoardAsset(new Vector3(3, 0, 4), new CreatureStat(12, 12), new CreatureStat(10, 10), new CreatureStat(13, 13), new CreatureStat(8, 11), new CreatureStat(0, 0));
BoardSessionManager.Creatures.Add(instigator);
BoardSessionManager.Creatures.Add(victim);
BoardSessionManager.InBoard = true;

// BepInEx starts the [BepInPlugin] class of the plug-in's assembly
Type plugin = Assembly.Load("ZenraTec").GetTypes().First(type => type.GetCustomAttribute<BepInPlugin>() != null);
BepInPlugin info = plugin.GetCustomAttribute<BepInPlugin>();
Console.WriteLine("Loading [" + info.Name + " " + info.Version + "] (" + info.GUID + ")");
Activator.CreateInstance(plugin);
Engine.RunFrame();

if (args.Length > 1)
{
    (Rect rect, string content) icon = GUI.Drawn.First(drawn => drawn.content.Contains("." + args[1] + "."));
    GUI.QueueClick(icon.rect.x + icon.rect.width / 2, icon.rect.y + icon.rect.height / 2);
    Engine.RunFrame();
}

List<Dictionary<string, object>> steps = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(args[0]))
    .Select(step => step.ToDictionary(parameter => parameter.Key, parameter => (object)parameter.Value)).ToList();
ActionBlocksProcessor.Execute(Path.GetFileNameWithoutExtension(args[0]), steps, instigator, victim);
// A minute of game clock at most, so that a roll that never comes in ends the run
for (int frame = 0; frame < 60 / Engine.FrameStep && ActionBlocksProcessor.GetProcessorState() != ProcessorState.Completed; frame++)
{
    Engine.RunFrame();
}

foreach ((string name, CreatureBoardAsset creature) in new[] { ("Instigator", instigator), ("Victim", victim) })
{
    string stats = string.Join(", ", new[] { "HP" }.Concat(CampaignSessionManager.StatNames).Select((stat, index) => stat + " " + creature.GetStatByIndex(index - 1).Value + "/" + creature.GetStatByIndex(index - 1).Max));
    Console.WriteLine(name + ": " + stats);
}
Console.WriteLine("Last frame drew:");
foreach ((Rect rect, string content) in GUI.Drawn)
{
    Console.WriteLine("  " + rect + " " + content);
}
return 0;
