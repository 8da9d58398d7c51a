using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GT.Core.Games;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Views.Learn;
using Brushes = System.Windows.Media.Brushes;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace GT.Windows.Views.Games;

/// <summary>The options a keyboard game configures its run with.</summary>
public class StageOptions
{
    /// <summary>
    /// Fields without an initializer start as null, false or 0; only CountdownFrom has its own
    /// default, 3.
    /// </summary>
    public string Keyboard;
    public List<Row> Rows;
    public string Layout;
    public int? TimeSec;
    public Func<List<Row>>? More;
    public Action? OnStart;
    public Action<StageDone>? OnDone;
    public Action? OnQuit;
    public Action? OnRestart;
    public string? Title;
    public bool Countdown;
    public IRoad? Road;
    public FrameworkElement? HeaderExtra;
    /// <summary>How long the last key sits on screen before the results take the stage.</summary>
    public int FinishHoldMs;
    public bool Free;
    public int CountdownFrom = 3;
}
