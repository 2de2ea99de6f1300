/*
 * Progress source with a title, percent and text; Update sets the percent and text together, and
 * ProgressCompleted signals the end.
 */
using System;

namespace AltaRo.Framework.Model;

public interface IProgress
{
    event EventHandler ProgressCompleted;
    
    string Title { get; }

    double ProgressPercent { get; }

    string ProgressString { get; }

    void UpdateProgressText(string text);

    void Update(double percentage, string text);
}
