using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void Duel()
    {
    }
}
