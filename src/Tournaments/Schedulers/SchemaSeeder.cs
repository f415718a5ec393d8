namespace ALDENO.Tournaments.Schedulers;

using System;
using System.Collections.Generic;
using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Сид схемы: порядок по рейтингу, раскладка кубка с разведением групп
/// и распределение по группам.
/// </summary>
static internal class SchemaSeeder
{
    const int SeparationRegion = 4;

    /// <summary>Потолок числа узлов поиска — защита от провала
    /// производительности у слишком тесных геометрий (backtracking
    /// в наихудшем случае пробегает всё дерево комбинаций); по исчерпании
    /// раскладка считается ненайденной.</summary>
    const long ArrangeNodeCap = 200_000;

    /// <summary>Сид фазы — только по рейтингу, при любом режиме.</summary>
    public static List<TournamentParticipantModel> Seed(
        IEnumerable<TournamentParticipantModel> participants, SeedingMode mode)
        => BracketBuilder.SeedByRating(participants);

    /// <summary>
    /// Сид кубка поверх групп: ранги раскладываются по слотам сетки так,
    /// чтобы внутри региона сетки (сначала четвёрки, затем пары) не было
    /// двух участников одной группы. Если раскладка невозможна —
    /// исходный порядок.
    /// </summary>
    public static List<TournamentParticipantModel> SeedWithGroupSeparation(
        List<TournamentParticipantModel> strengthOrder, Func<TournamentParticipantModel, int> groupOf)
    {
        int n = strengthOrder.Count;
        var groups = strengthOrder.Select(groupOf).ToArray();
        // With a single group there is nothing to separate, so the strength order is kept.
        if (groups.Distinct().Count() <= 1)
            return strengthOrder.ToList();

        int p = BracketBuilder.NextPowerOfTwo(n);
        // обратное отображение порядка слотов сетки
        var slotOrder = BracketBuilder.BuildSeedSlotOrder(p);
        // Inverts slotOrder: slotOfRank[r] is the bracket slot where rank r sits.
        var slotOfRank = new int[p];
        for (int i = 0; i < p; i++)
            slotOfRank[slotOrder[i]] = i;

        // регионы от крупного к мелкому: берётся первая найденная раскладка
        for (int region = Math.Min(SeparationRegion, p); region >= 2; region >>= 1)
        {
            if (TryArrange(n, p, slotOfRank, groups, region) is { } arrangement)
                return arrangement.Select(rank => strengthOrder[rank]).ToList();
        }

        return strengthOrder.ToList();
    }

    /// <summary>
    /// Позиционный поиск раскладки рангов по слотам сетки: кандидат может
    /// сесть в слот, только если в каждом регионе размером до
    /// <paramref name="enforceRegion"/>, содержащем слот, нет уже
    /// посаженного участника его группы.
    /// </summary>
    static int[]? TryArrange(int n, int bracketSize, int[] slotOfRank, int[] groups,
        int enforceRegion)
    {
        var bySlot = new int[bracketSize];
        Array.Fill(bySlot, -1);
        var used = new bool[n];
        long nodes = 0;

        bool Fits(int slot, int candidate)
        {
            // Checks every enclosing block of 2, 4, ... up to enforceRegion. A clash at any size
            // rejects the candidate.
            for (int region = 2; region <= enforceRegion; region <<= 1)
            {
                // Aligns the slot to the start of its block. For slot 5 with region 4 this gives
                // 4, so slots 4..7 are checked.
                int regionStart = slot / region * region;
                for (int s = regionStart; s < regionStart + region; s++)
                    if (bySlot[s] >= 0 && groups[bySlot[s]] == groups[candidate])
                        return false;
            }

            return true;
        }

        bool Recurse(int position)
        {
            // Counts every call, including the steps that skip empty positions. Going past the cap
            // returns false along the whole path, so this region counts as not found.
            if (++nodes > ArrangeNodeCap)
                return false;

            if (position == bracketSize)
                return true;

            int currentSlot = slotOfRank[position];

            // позиция сетки без участника остаётся пустой
            if (position >= n)
                return Recurse(position + 1);

            // Candidates are tried strongest first, so the result stays as close as possible to
            // the strength order.
            for (int candidate = 0; candidate < n; candidate++)
            {
                if (used[candidate] || !Fits(currentSlot, candidate))
                    continue;
                bySlot[currentSlot] = candidate;
                used[candidate] = true;
                if (Recurse(position + 1))
                    return true;
                // Undoes the seat before trying the next candidate, so Fits only sees players who
                // are still seated.
                bySlot[currentSlot] = -1;
                used[candidate] = false;
            }

            return false;
        }

        if (!Recurse(0))
            return null;

        var arrangement = new int[n];
        for (int i = 0; i < n; i++)
            arrangement[i] = bySlot[slotOfRank[i]];
        return arrangement;
    }

    /// <summary>
    /// Распределение сидованного списка по группам заданных размеров:
    /// <see cref="SeedingMode.Rating"/> заполняет группы подряд,
    /// <see cref="SeedingMode.Even"/> — по очереди, остальные — змейкой.
    /// </summary>
    public static List<List<TournamentParticipantModel>> DistributeIntoGroups(
        List<TournamentParticipantModel> seeded, int[] groupSizes, SeedingMode mode)
    {
        int groupCount = groupSizes.Length;
        var groups = new List<List<TournamentParticipantModel>>(groupCount);
        for (int g = 0; g < groupCount; g++) groups.Add(new List<TournamentParticipantModel>(groupSizes[g]));

        switch (mode)
        {
            case SeedingMode.Rating:
                {
                    int index = 0;
                    for (int g = 0; g < groupCount; g++)
                        for (int s = 0; s < groupSizes[g] && index < seeded.Count; s++)
                            groups[g].Add(seeded[index++]);
                    break;
                }
            case SeedingMode.Even:
                AssignRoundRobin(seeded, groups, groupSizes, snake: false);
                break;
            // Any other mode snakes, for example groups 1,2,3 then 3,2,1.
            default: // змейка
                AssignRoundRobin(seeded, groups, groupSizes, snake: true);
                break;
        }

        return groups;
    }

    /// <summary>
    /// Раздача по очереди в исходном порядке: каждый проход даёт по одному
    /// участнику каждой незаполненной группе; при <paramref name="snake"/>
    /// направление прохода чередуется (вперёд, потом назад).
    /// </summary>
    static void AssignRoundRobin(List<TournamentParticipantModel> seeded,
        List<List<TournamentParticipantModel>> groups, int[] groupSizes, bool snake)
    {
        int groupCount = groups.Count;
        int index = 0;
        bool forward = true;

        while (index < seeded.Count)
        {
            bool assignedThisPass = false;

            for (int i = 0; i < groupCount; i++)
            {
                int g = forward ? i : groupCount - 1 - i;
                // A full group is skipped, so with unequal sizes the smaller groups drop out of
                // later passes.
                if (groups[g].Count >= groupSizes[g]) continue;
                if (index >= seeded.Count) break;

                groups[g].Add(seeded[index++]);
                assignedThisPass = true;
            }

            // The direction flips after every pass, even a pass that assigned nothing.
            if (snake) forward = !forward;
            // Stops once every group is full. Players who did not fit are left out, and the loop
            // cannot run forever.
            if (!assignedThisPass) break;
        }
    }
}
