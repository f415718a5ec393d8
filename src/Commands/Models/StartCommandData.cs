/*
 * Describes a start request: which kind of start, optional hand and player targets, and a search
 * string, user token or chat id that only code in this assembly can set.
 */
using System;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class StartCommandData : AbstractCommandModel
{
    public enum StartType
    {
        Default,
        AboutIdealGame,
        AboutRanking,
        AboutQualifying,
        MyInfo,
        SearchSwitch,
        UserToken,
        ChatCoordinates
    }

    public StartType Type { get; set; }

    public int? TargetHandId { get; set; }

    public int? FilterPlayerId { get; set; }
    
    public string? SearchString { get; internal set; }
    
    public Guid? UserToken { get; internal set; }
    
    public int? ChatId { get; internal set; }
}
