/*
 * Serializable team record pairing a team abbreviation with an array of player strings.
 */
using System;
namespace OBDALIA.Contests
{
    [Serializable]
    public class TieredTeam
    { 

        //************************************************
        //Properties
        //**************************************************
        public string Abbreviation { get; set; }

        public string[] Players { get; set; }



    }
}
