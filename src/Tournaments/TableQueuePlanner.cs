using ALDENO.Tournaments.Schedulers;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Чистый планировщик очереди столов: без EF/сервисов — fixture-friendly ядро.
/// Только лайв-матчи (TableNumber != null). Все решения детерминированы: ничьи разрешает id матча.
/// </summary>
public static class TableQueuePlanner
{
    /// <summary>
    /// Marks a participant with no finished match that has an end time; as a rest value it sorts
    /// ahead of any real rest in Compare, and it also serves as the starting bound for the progress
    /// search in TakeNextOffer.
    /// </summary>
    private const double InfiniteRest = double.MaxValue;

    /// <summary>
    /// Live means a match is holding a table and its players; these statuses feed the table map,
    /// the busy set and the group load.
    /// </summary>
    public static bool IsLive(TournamentMatchStatus status)
        => status is TournamentMatchStatus.Called or TournamentMatchStatus.Active or TournamentMatchStatus.InProgress;

    private static bool IsFinished(TournamentMatchStatus status)
        => status is TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover or TournamentMatchStatus.Cancelled;

    private static bool HasEmptySlot(TournamentMatchModel m)
        => m.Participant1Id is null || m.Participant2Id is null;

    /// <summary>
    /// Adds one to the count for the key, creating it at 1 when absent.
    /// </summary>
    private static void Increment(Dictionary<int, int> map, int key)
        => map[key] = map.TryGetValue(key, out var count) ? count + 1 : 1;

    /// <summary>
    /// Keeps the latest end time seen per participant, so the input order of finished matches does
    /// not matter.
    /// </summary>
    private static void AccumulateLastEnded(Dictionary<int, DateTime> map, int participantId, DateTime endedAt)
    {
        if (!map.TryGetValue(participantId, out var current) || endedAt > current)
        {
            map[participantId] = endedAt;
        }
    }

    /// <summary>
    /// Share of a group's matches already live or finished, e.g. 3 of 6 gives 0.5. Non-group rounds
    /// and groups of unknown or zero size give 0, so they sort with untouched groups.
    /// </summary>
    private static double GroupProgress(TournamentMatchModel m, Dictionary<int, int> groupLoad, Dictionary<int, int> groupSize)
    {
        if (m.Round is { } round && GroupRoundCoding.IsGroupRound(round)
            && groupSize.TryGetValue(GroupRoundCoding.GroupOf(round), out var size) && size > 0)
        {
            // A group with nothing started has no load entry; total then stays 0.
            groupLoad.TryGetValue(GroupRoundCoding.GroupOf(round), out var total);
            return (double)total / size;
        }

        return 0;
    }

    /// <summary>
    /// Снимок состояния турнира для сравнения матчей по справедливости. Считается один раз за пересчёт
    /// («считается один раз на пересчёт; пересчёт триггерится событиями жизненного цикла»).
    /// </summary>
    public sealed class FairnessContext
    {
        internal Dictionary<int, int> GroupLoad { get; } = new();
        internal Dictionary<int, int> GroupSize { get; } = new();
        internal Dictionary<int, int> Played { get; } = new();
        internal Dictionary<int, DateTime> LastEnded { get; } = new();
        internal DateTime Now { get; init; }

        /// <summary>
        /// One pass over all matches. Group size counts every status, while load, played counts and
        /// last end times count only live or finished matches, so progress only grows as matches
        /// start.
        /// </summary>
        public static FairnessContext Build(IEnumerable<TournamentMatchModel> matches, DateTime now)
        {
            var ctx = new FairnessContext { Now = now };
            foreach (var m in matches)
            {
                var isLive = IsLive(m.Status);
                var isFinished = IsFinished(m.Status);

                // Размер группы (знаменатель progress) — по всем раундам, не по статусу.
                if (m.Round is { } roundAll && GroupRoundCoding.IsGroupRound(roundAll))
                {
                    Increment(ctx.GroupSize, GroupRoundCoding.GroupOf(roundAll));
                }

                // Waiting matches add only to group size, so they never count as load or as games
                // played.
                if (!isLive && !isFinished)
                {
                    continue;
                }

                if (m.Round is { } round && GroupRoundCoding.IsGroupRound(round))
                {
                    Increment(ctx.GroupLoad, GroupRoundCoding.GroupOf(round));
                }

                // Live matches add to group load but not to played counts; a game counts as played
                // only once it is finished or cancelled.
                if (isFinished)
                {
                    if (m.Participant1Id is { } p1)
                    {
                        Increment(ctx.Played, p1);
                        if (m.EndedAt is { } end1)
                        {
                            AccumulateLastEnded(ctx.LastEnded, p1, end1);
                        }
                    }

                    if (m.Participant2Id is { } p2)
                    {
                        Increment(ctx.Played, p2);
                        if (m.EndedAt is { } end2)
                        {
                            AccumulateLastEnded(ctx.LastEnded, p2, end2);
                        }
                    }
                }
            }

            return ctx;
        }

        internal double GroupProgressOf(TournamentMatchModel m)
            => GroupProgress(m, GroupLoad, GroupSize);

        internal int PlayedOf(int participantId)
            => Played.TryGetValue(participantId, out var count) ? count : 0;

        /// <summary>
        /// Minutes since the participant's last end; a participant who never finished a match gets
        /// the maximum, so a fresh pair wins the rest step.
        /// </summary>
        internal double RestOf(int participantId)
            => LastEnded.TryGetValue(participantId, out var at) ? (Now - at).TotalMinutes : InfiniteRest;
    }

    /// <summary>
    /// 1) progress lower 2) played sum lower 3) played max lower 4) rest desc 5) bracket asc, round asc 6) id asc.
    /// </summary>
    public static int Compare(TournamentMatchModel a, TournamentMatchModel b, FairnessContext ctx)
    {
        // Lower progress first, so groups that lag are offered tables before groups that are far
        // along.
        var cmp = ctx.GroupProgressOf(a).CompareTo(ctx.GroupProgressOf(b));
        if (cmp != 0) return cmp;

        // Вызывающие (Build) отфильтровали IsReady (обе стороны заполнены) — non-null предусловие.
        var aSum = ctx.PlayedOf(a.Participant1Id!.Value) + ctx.PlayedOf(a.Participant2Id!.Value);
        var bSum = ctx.PlayedOf(b.Participant1Id!.Value) + ctx.PlayedOf(b.Participant2Id!.Value);
        cmp = aSum.CompareTo(bSum);
        if (cmp != 0) return cmp;

        // With equal sums, the pair whose busier player has played less wins: 2+2 beats 3+1.
        var aMax = System.Math.Max(ctx.PlayedOf(a.Participant1Id!.Value), ctx.PlayedOf(a.Participant2Id!.Value));
        var bMax = System.Math.Max(ctx.PlayedOf(b.Participant1Id!.Value), ctx.PlayedOf(b.Participant2Id!.Value));
        cmp = aMax.CompareTo(bMax);
        if (cmp != 0) return cmp;

        // rest = min(rest(p1), rest(p2)); больший rest приоритетнее (поэтому b vs a).
        var aRest = System.Math.Min(ctx.RestOf(a.Participant1Id!.Value), ctx.RestOf(a.Participant2Id!.Value));
        var bRest = System.Math.Min(ctx.RestOf(b.Participant1Id!.Value), ctx.RestOf(b.Participant2Id!.Value));
        cmp = bRest.CompareTo(aRest);
        if (cmp != 0) return cmp;

        cmp = a.Bracket.CompareTo(b.Bracket);
        if (cmp != 0) return cmp;

        // A missing round sorts as round 0.
        var aRound = a.Round ?? 0;
        var bRound = b.Round ?? 0;
        cmp = aRound.CompareTo(bRound);
        if (cmp != 0) return cmp;

        // The match id ends all ties, so the order is total and the same on every rebuild.
        return a.Id.CompareTo(b.Id);
    }

    /// <summary>
    /// Makes one table slot per table from 1 up to the larger of tablesCount and the highest live
    /// table number; only tables without a live match get an offer.
    /// </summary>
    public static Plan Build(IReadOnlyCollection<TournamentMatchModel> matches, int tablesCount, DateTime now)
    {
        var ctx = FairnessContext.Build(matches, now);

        // CurrentMatch по TableNumber — только лайв-матчи; при дубле столов остаётся первый встреченный лайв-матч.
        var currentByTable = new Dictionary<int, TournamentMatchModel>();
        foreach (var m in matches)
        {
            if (m.TableNumber is { } tableNumber && IsLive(m.Status))
            {
                // With two live matches on one table, the first in input order is kept and the
                // other is not shown on that table.
                if (!currentByTable.ContainsKey(tableNumber))
                {
                    currentByTable[tableNumber] = m;
                }
            }
        }

        var busy = new HashSet<int>();
        // Any player in a live match is busy, whether the match is on a table or not.
        foreach (var m in matches)
        {
            if (!IsLive(m.Status))
            {
                continue;
            }

            // Лайв-матч обязан иметь обоих (IsReady), защитная проверка отсекает слоты с пустым участником.
            if (m.Participant1Id is { } p1) busy.Add(p1);
            if (m.Participant2Id is { } p2) busy.Add(p2);
        }

        // План очереди включает пары с busy-участниками (Waiting) — HUD показывает «ждём».
        var queue = matches
            .Where(m => m.Status == TournamentMatchStatus.Scheduled && !HasEmptySlot(m))
            .OrderBy(m => m, Comparer<TournamentMatchModel>.Create((x, y) => Compare(x, y, ctx)))
            .Select(m =>
            {
                var blockers = new List<int>();
                if (m.Participant1Id is { } p1b && busy.Contains(p1b)) blockers.Add(p1b);
                if (m.Participant2Id is { } p2b && busy.Contains(p2b)) blockers.Add(p2b);

                return new QueueEntry(m, blockers.Count == 0, blockers);
            })
            .ToList();

        // «Свободность»: busy = участник играет там же. tablesCount — минимум; столы за его пределами
        // выводятся по TableNumber, иначе их next никогда не вычислялся и матч выглядел истинно свободным.
        var total = System.Math.Max(tablesCount, currentByTable.Keys.DefaultIfEmpty(0).Max());
        // A copy, so offers made in this build raise progress for the next slot without changing
        // the shared context.
        var localGroupLoad = new Dictionary<int, int>(ctx.GroupLoad);
        var committed = new HashSet<int>();
        var readyEntries = queue.Where(e => e.IsReady).ToList();
        var slots = new List<TableSlot>(total);
        for (var tableNumber = 1; tableNumber <= total; tableNumber++)
        {
            currentByTable.TryGetValue(tableNumber, out var current);
            TournamentMatchModel? next = null;
            // Occupied tables get no offer; offers go to free tables in ascending table number, so
            // lower tables get the better matches.
            if (current is null)
            {
                // Slot-local next recompute: лучший ready-матч без участников других столов.
                next = TakeNextOffer(readyEntries, localGroupLoad, ctx.GroupSize, committed);
            }

            slots.Add(new TableSlot(tableNumber, current, next));
        }

        return new Plan(slots, queue);
    }

    /// <summary>
    /// Детерминированно выдаёт следующий матч для пустого стола (slot-local recompute + no
    /// double assignment): берётся лучший ready-матч, чьи участники ещё не забронированы текущим
    /// пересчётом (и сам матч уже выдан другому столу — удаляется из пула). Локальная groupLoad
    /// накапливается между слотами: матчи, выданные на текущем пересчёте, влияют на progress следующего.
    /// Все выдачи за один Build учитывают друг друга: GroupProgressOf читает ctx.GroupLoad, а
    /// TakeNextOffer наращивает скопированный localGroupLoad — оба конвейера синхронны.
    /// </summary>
    private static TournamentMatchModel? TakeNextOffer(
        List<QueueEntry> readyEntries,
        Dictionary<int, int> localGroupLoad,
        Dictionary<int, int> groupSize,
        HashSet<int> committed)
    {
        QueueEntry? best = null;
        var bestProgress = InfiniteRest;
        // readyEntries is in fairness order and only a strictly lower progress replaces the best,
        // so among equal progress the earlier, fairer match wins.
        foreach (var entry in readyEntries)
        {
            var m = entry.Match;
            // Skips matches whose players were already offered a table in this build, so no player
            // is placed on two tables.
            if (committed.Contains(m.Participant1Id!.Value) || committed.Contains(m.Participant2Id!.Value))
            {
                continue;
            }

            var progress = GroupProgress(m, localGroupLoad, groupSize);
            if (progress < bestProgress)
            {
                best = entry;
                bestProgress = progress;
            }
        }

        if (best is null)
        {
            return null;
        }

        var matched = best.Match;
        // Taken out of the pool so no other table is offered the same match.
        readyEntries.Remove(best);
        committed.Add(matched.Participant1Id!.Value);
        committed.Add(matched.Participant2Id!.Value);
        // The offered group match counts as load, so the next free table leans toward other
        // groups.
        if (matched.Round is { } nextRound && GroupRoundCoding.IsGroupRound(nextRound))
        {
            Increment(localGroupLoad, GroupRoundCoding.GroupOf(nextRound));
        }

        return matched;
    }

    public sealed record QueueEntry(TournamentMatchModel Match, bool IsReady, IReadOnlyList<int> BlockerParticipantIds);

    public sealed record TableSlot(int TableNumber, TournamentMatchModel? CurrentMatch, TournamentMatchModel? NextInQueue);

    public sealed record Plan(IReadOnlyList<TableSlot> Tables, IReadOnlyList<QueueEntry> Queue);
}
