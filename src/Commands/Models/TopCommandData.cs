/*
 * Parameters for a top listing. Interval and limit default to the chat values of the configuration
 * passed in, a target chat id is optional, and IsFull adds nothing to the base check.
 */
using System;

using ALDENO.Commands.Abstractions;
using ALDENO.Configuration;
using ALDENO.Types;

namespace ALDENO.Commands.Models;

[Serializable]
public class TopCommandData : AbstractCommandModel
{
    public TopCommandData(AldenoConfiguration _aldenoConfiguration)
    {
        Type = _aldenoConfiguration.TopIntervalInChat;
        Limit = _aldenoConfiguration.TopLimitInChat;
    }

    public TopInterval Type { get; set; }

    public int Limit { get; set; }
    
    public int? TargetChatId { get; set; }
    
    public override bool IsFull()
    {
        return base.IsFull();
    }
}
