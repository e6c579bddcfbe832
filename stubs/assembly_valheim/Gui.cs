// Stand-in for the game's console and crafting panel (assembly_valheim). The panel fills its
// requirement slots (children res_icon and res_amount) with the selected recipe's requirements,
// as many at a time as it has slots, paging through the rest frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public readonly List<string> m_chatBuffer = new List<string>();

    public class ConsoleCommand
    {
        public readonly string Command, Description;
        readonly Action<string[]> action;

        public ConsoleCommand(string command, string description, Action<string[]> action)
        {
            Command = command; Description = description; this.action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(string[] args) => action(args);
    }

    public void Print(string text)
    {
        m_chatBuffer.Add(text);
        System.Console.Out.WriteLine(text);
    }

    /// <summary>Runs a typed line: the first word names the command, the rest are its arguments.</summary>
    public void TryRunCommand(string text)
    {
        var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        if (commands.TryGetValue(parts[0].ToLowerInvariant(), out var c)) c.RunAction(parts.Skip(1).ToArray());
        else Print("Unknown command " + parts[0]);
    }
}

public class Console : Terminal
{
    public static Console instance;

    void Awake() { instance = this; }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    /// <summary>The requirement slots, set in the panel's prefab.</summary>
    public GameObject[] m_recipeRequirementList = new GameObject[0];
    public Recipe m_selectedRecipe;
    public int m_craftQuality = 1;
    List<Piece.Requirement> m_reqList = new List<Piece.Requirement>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Humanoid player, float dt)
    {
        if (m_selectedRecipe) SetupRequirementList(m_craftQuality, m_selectedRecipe);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void SetupRequirementList(int quality, Recipe recipe)
    {
        m_reqList.Clear();
        foreach (var r in recipe.m_resources)
            if (r.m_resItem && r.GetAmount(quality) > 0) m_reqList.Add(r);
        int n = m_recipeRequirementList.Length;
        int pages = Math.Max(1, (m_reqList.Count + n - 1) / n);
        int first = Time.frameCount % pages * n;
        for (int i = 0; i < n; i++)
        {
            var slot = m_recipeRequirementList[i];
            bool used = first + i < m_reqList.Count;
            slot.SetActive(used);
            if (!used) continue;
            var req = m_reqList[first + i];
            slot.transform.Find("res_icon").GetComponent<Image>().sprite = req.m_resItem.m_itemData.m_shared.m_icons.FirstOrDefault();
            slot.transform.Find("res_amount").GetComponent<Text>().text = req.GetAmount(quality).ToString();
        }
    }
}
