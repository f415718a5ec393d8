using ALDENO.Configuration;
using ALDENO.DataProviders;

namespace ALDENO.Helpers;

/// <summary>
/// Splits a list into chunks that each fit in one message, measured by the length<br/>
/// of the rendered message rather than by a count of items alone.<br/>
/// </summary>
public static class MessageChunker
{
    /// <summary>
    /// How far short of <see cref="AldenoConfiguration.MaxMessageLength"/> a chunk may be<br/>
    /// made to end, to leave room for lines written around it.<br/>
    /// </summary>
    public const int ConfirmedLineHeadroom = 40;

    /// <summary>
    /// Groups <paramref name="items"/> into chunks of up to <paramref name="maxItems"/><br/>
    /// each, and no longer than <paramref name="maxLength"/> a piece once rendered<br/>
    /// with <paramref name="render"/>.<br/>
    /// </summary>
    /// <remarks>
    /// Each item is appended to the current chunk and the chunk is rendered and measured<br/>
    /// again; when it no longer fits, the item opens the next chunk. A single item is<br/>
    /// always kept, even when it is too long on its own.<br/>
    /// </remarks>
    /// <typeparam name="T">What the list is a list of.</typeparam>
    /// <param name="items">The items to chunk, in order.</param>
    /// <param name="render">
    /// What a candidate chunk would be sent as, given the chunk and its index among<br/>
    /// the chunks.<br/>
    /// </param>
    /// <param name="maxItems">The most items in a chunk; at least one.</param>
    /// <param name="perItemHeadroom">
    /// Extra length counted for each item in a chunk beyond the rendered length;<br/>
    /// zero where the render is the whole message.<br/>
    /// </param>
    /// <param name="maxLength">The most a chunk's message is; defaults to the message limit.</param>
    /// <returns>The chunks, in order; empty when there is nothing to send.</returns>
    public static List<List<T>> Chunk<T>(
        IReadOnlyList<T>            items,
        Func<IReadOnlyList<T>, int, string> render,
        int                         maxItems,
        int                         perItemHeadroom = 0,
        int?                        maxLength       = null
    )
    {
        // With no item allowed in a chunk, the loop would never end a chunk; zero or less throws
        // instead.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxItems, 1);

        int limit = maxLength ?? AldenoConfiguration.MaxMessageLength;

        List<List<T>> chunks  = [];
        List<T>       current = [];

        foreach (T item in items)
        {
            current.Add(item);

            // A lone item is never measured, so an item longer than the limit still goes out,
            // alone in its chunk, rather than making an empty one.
            if (current.Count <= 1) // An item that is too big is sent as it is, rather than stuck in a chunk forever.
            {
                continue;
            }

            // The candidate is measured under the index it would have, which is the count of
            // chunks closed so far, since render may write the index into the message.
            if (current.Count > maxItems || !Measures(current, chunks.Count))
            {
                // The last item did not fit with the rest: it opens the next chunk.

                current.RemoveAt(current.Count - 1);
                chunks.Add(current);
                // The item that did not fit is measured only when a second item joins it, so a
                // chunk is checked against the limit once it holds two items.
                current = [item];
            }
        }

        // An empty input leaves current empty, so no empty chunk is added and the result is an
        // empty list.
        if (current.Count > 0)
        {
            chunks.Add(current);
        }

        return chunks;

        bool Measures(List<T> chunk, int index)
        {
            // Headroom grows with the chunk: for example 10 items at 5 each with a limit of 4096
            // leaves 4046 for the rendered text.
            return Helper.VisibleLength(render(chunk, index)) + (chunk.Count * perItemHeadroom) <= limit;
        }
    }

}
