/*
 * Fixed strings sent over the network to start a match and report its outcome.
 */
using UnityEngine;

//Send or receive Msg
public class FixMsg
{
    public const string GameStart = "GameStart";
    public const string GameOver = "GameOver";
    public const string Win = "Win";
    public const string Defeated = "Defeated";
}
