/*
 * Declares the enums the game shares: tile marks, game phase, input commands, chord outcomes,
 * dialog identifiers and gamepad commands. The file holds no logic.
 */
namespace Minesweeper3000
{
    public enum Tile
    {
        Hidden,
        Flag,
        Question,
        Revealed,
    }

    public enum Phase { Ready, Playing, Won, Lost }

    public enum Cmd
    {
        Up, Down, Left, Right,
        Activate, Mark, Cancel, Menu,
    }

    public enum ChordResult
    {
        None,
        BadGuess,
        Opened,
        Tripped,
    }

    public enum Dlg
    {
        None,
        SelectDifficulty,
        Options,
        Stats,
        ResetStats,
        Appearance,
        Won,
        Lost,
        NewGame,
        Exit,
        SavedGame,
        ChangedSettings,
        Help,
        About,
        TestText,
    }

    /// <summary>
    /// Unlike Cmd, PadCmd begins with None, so a default PadCmd value means no command rather than
    /// Up.
    /// </summary>
    public enum PadCmd
    {
        None,
        Up, Down, Left, Right,
        Reveal, Flag, Cancel, Menu,
    }
}
