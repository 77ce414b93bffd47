using System.Collections.Generic;
using OBDALIA.Data;
using OBDALIA.CCGEngine.Models;
using OBDALIA.NBAEngine.Models;

/// <summary>
/// Container class for test pack information that is not possible with JSON infrastructure
/// </summary>
public class Test_Pack {
    public List<PlayerCardInstance> PlayerCards {
        get;
        set;
    }

    public List<ActionCardInstance> ActionCards {
        get;
        set;
    }

    public Test_Pack() {
        this.PlayerCards = new List<PlayerCardInstance>();
        this.ActionCards = new List<ActionCardInstance>();
    }
}
