/*
 * Describes one bracket template node: its seeding, source and destination links and places, plus
 * the lap and band values that RttfBracketBuilder groups into sub-trees.
 */
namespace ALDENO.Tournaments.Rttf;

public sealed class TemplateNode
{
    public int Number { get; set; }
    public int Type { get; set; }
    public int? Seeding1 { get; set; }
    public int? Seeding2 { get; set; }
    public int? SrcNode1 { get; set; }
    public int? SrcNode2 { get; set; }
    public int? WinnerDestNode { get; set; }
    public int? LooserDestNode { get; set; }
    public int? WinnerPlace { get; set; }
    public int? LooserPlace { get; set; }
    public int Lap { get; set; }
    public int BandPlace { get; set; }
    public int BandLevel { get; set; }
}
