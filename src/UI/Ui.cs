/*
 * Custom WPF layout panels and a spinner. Stack and AdaptiveGrid skip collapsed children in both
 * passes, so spacing falls only between shown items. AdaptiveGrid picks its column count from the
 * width, AspectBox derives height from width, and Container centres its child in a capped width.
 * Each arrange pass places children by the DesiredSize from the measure pass, so measure must come
 * first, as WPF layout does.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace DrariDor.UI;

/// <summary>
/// A panel that stacks its children — the StackPanel, but one that measures only what's shown.
/// </summary>
public sealed class Stack : System.Windows.Controls.Panel
{
    public System.Windows.Controls.Orientation Orientation { get; set; } = System.Windows.Controls.Orientation.Vertical;
    public double Spacing { get; set; }

    /// <summary>
    /// Collapsed children are neither measured nor arranged, so they take no space and add no
    /// spacing.
    /// </summary>
    private System.Collections.Generic.IEnumerable<System.Windows.UIElement> Shown =>
        InternalChildren.Cast<System.Windows.UIElement>().Where(c => c.Visibility != System.Windows.Visibility.Collapsed);

    /// <summary>
    /// Each child gets the full cross size and unlimited length. The result is the summed lengths
    /// plus Spacing between items, by the largest cross size. For example, vertical children 40 and
    /// 60 tall with Spacing 8 give a height of 108.
    /// </summary>
    protected override System.Windows.Size MeasureOverride(System.Windows.Size available)
    {
        double length = 0, span = 0;
        bool first = true;
        foreach (var child in Shown)
        {
            if (Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                child.Measure(new System.Windows.Size(available.Width, double.PositiveInfinity));
                length += child.DesiredSize.Height + (first ? 0 : Spacing);
                span = Math.Max(span, child.DesiredSize.Width);
            }
            else
            {
                child.Measure(new System.Windows.Size(double.PositiveInfinity, available.Height));
                length += child.DesiredSize.Width + (first ? 0 : Spacing);
                span = Math.Max(span, child.DesiredSize.Height);
            }
            first = false;
        }
        return Orientation == System.Windows.Controls.Orientation.Vertical
            ? new System.Windows.Size(span, length)
            : new System.Windows.Size(length, span);
    }

    /// <summary>
    /// Children sit end to end at their desired lengths, each stretched to the full cross size, and
    /// any leftover length stays empty.
    /// </summary>
    protected override System.Windows.Size ArrangeOverride(System.Windows.Size final)
    {
        double cursor = 0;
        bool first = true;
        foreach (var child in Shown)
        {
            if (!first) cursor += Spacing;
            if (Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                child.Arrange(new System.Windows.Rect(0, cursor, final.Width, child.DesiredSize.Height));
                cursor += child.DesiredSize.Height;
            }
            else
            {
                child.Arrange(new System.Windows.Rect(cursor, 0, child.DesiredSize.Width, final.Height));
                cursor += child.DesiredSize.Width;
            }
            first = false;
        }
        return final;
    }
}

/// <summary>The responsive grid the live site draws — as many columns as fit.</summary>
public sealed class AdaptiveGrid : System.Windows.Controls.Panel
{
    public double MinItemWidth { get; set; } = 300;
    public double Spacing { get; set; } = 16;
    public int MaxColumns { get; set; } = 4;

    /// <summary>
    /// Fits n cells of at least MinItemWidth with n-1 gaps: n =
    /// floor((width+Spacing)/(MinItemWidth+Spacing)), clamped to 1..MaxColumns, where a MaxColumns
    /// below 1 counts as 1. With the defaults, width 950 gives floor(966/316) = 3.
    /// </summary>
    private int Columns(double width) =>
        Math.Clamp((int)Math.Floor((width + Spacing) / (MinItemWidth + Spacing)), 1, Math.Max(1, MaxColumns));

    private System.Collections.Generic.List<System.Windows.UIElement> Items =>
        InternalChildren.Cast<System.Windows.UIElement>().Where(c => c.Visibility != System.Windows.Visibility.Collapsed).ToList();

    protected override System.Windows.Size MeasureOverride(System.Windows.Size available)
    {
        // Under unlimited width it assumes room for exactly three minimum cells. Cells share what
        // the gaps leave: 950 across 3 columns gives (950-32)/3 = 306 each.
        double width = double.IsInfinity(available.Width) ? MinItemWidth * 3 + Spacing * 2 : available.Width;
        int columns = Columns(width);
        double cell = (width - Spacing * (columns - 1)) / columns;
        var items = Items;
        double total = 0;
        // Rows are taken a column count at a time; a row is as tall as its tallest item, and each
        // row after the first adds Spacing.
        for (int i = 0; i < items.Count; i += columns)
        {
            double rowHeight = 0;
            foreach (var child in items.Skip(i).Take(columns))
            {
                child.Measure(new System.Windows.Size(cell, double.PositiveInfinity));
                rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            }
            total += rowHeight + (i > 0 ? Spacing : 0);
        }
        return new System.Windows.Size(width, total);
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size final)
    {
        int columns = Columns(final.Width);
        double cell = (final.Width - Spacing * (columns - 1)) / columns;
        var items = Items;
        double y = 0;
        for (int i = 0; i < items.Count; i += columns)
        {
            var row = items.Skip(i).Take(columns).ToList();
            // Every row holds at least one item, so Max has values; each item is stretched to the
            // row's height.
            double height = row.Max(c => c.DesiredSize.Height);
            for (int c = 0; c < row.Count; c++)
                row[c].Arrange(new System.Windows.Rect(c * (cell + Spacing), y, cell, height));
            y += height + Spacing;
        }
        return final;
    }
}

/// <summary>Keeps its child at a fixed aspect ratio, sized by the width it is given.</summary>
public sealed class AspectBox : System.Windows.Controls.Decorator
{
    public double Ratio { get; set; } = 16.0 / 9.0;

    protected override System.Windows.Size MeasureOverride(System.Windows.Size available)
    {
        // With unlimited width it falls back to 480, so height becomes 480 / (16/9) = 270.
        double width = double.IsInfinity(available.Width) ? 480 : available.Width;
        var size = new System.Windows.Size(width, width / Ratio);
        Child?.Measure(size);
        return size;
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size final)
    {
        // Arrange ignores the final height and again uses width over Ratio.
        Child?.Arrange(new System.Windows.Rect(0, 0, final.Width, final.Width / Ratio));
        return new System.Windows.Size(final.Width, final.Width / Ratio);
    }
}

/// <summary>The site's centred container, so every page shares one width and one rhythm.</summary>
public sealed class Container : System.Windows.Controls.Decorator
{
    public double Max { get; set; } = 1180;
    public double Side { get; set; } = 32;

    /// <summary>
    /// Subtracts Side on each side, caps at Max and never goes below zero: 1000 gives 936, while
    /// 1400 gives 1180.
    /// </summary>
    private double Inner(double width) => Math.Max(0, Math.Min(width - Side * 2, Max));

    protected override System.Windows.Size MeasureOverride(System.Windows.Size available)
    {
        double width = double.IsInfinity(available.Width) ? Max : Inner(available.Width);
        Child?.Measure(new System.Windows.Size(width, available.Height));
        double height = Child?.DesiredSize.Height ?? 0;
        // Claims the whole available width so arrange has room to centre the child; only under
        // unlimited width does it report Max plus both sides.
        return new System.Windows.Size(double.IsInfinity(available.Width) ? width + Side * 2 : available.Width, height);
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size final)
    {
        double width = Inner(final.Width);
        Child?.Arrange(new System.Windows.Rect((final.Width - width) / 2, 0, width, final.Height));
        return final;
    }
}

/// <summary>The loading spinner — a vector, owned here, never a reused bitmap.</summary>
public sealed class Spinner : System.Windows.Controls.Grid
{
    public Spinner(double size = 34)
    {
        Width = Height = size;

        // The faint full ring has no size of its own and fills the grid, and the arc spins over
        // it.
        var track = new System.Windows.Shapes.Ellipse { StrokeThickness = 3, Opacity = .25 };
        track.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "CyanText");

        // A quarter arc of radius 15 around 17,17 on a 34-unit canvas; the Viewbox scales it to
        // any spinner size.
        var arc = new System.Windows.Shapes.Path
        {
            Data = System.Windows.Media.Geometry.Parse("M 17,2 A 15,15 0 0 1 32,17"),
            StrokeThickness = 3, StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
            StrokeEndLineCap = System.Windows.Media.PenLineCap.Round, Stretch = System.Windows.Media.Stretch.None,
        };
        arc.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "CyanText");

        var viewbox = new System.Windows.Controls.Viewbox
        {
            Child = new System.Windows.Controls.Canvas { Width = 34, Height = 34, Children = { arc } },
        };
        var rotate = new System.Windows.Media.RotateTransform();
        viewbox.RenderTransformOrigin = new System.Windows.Point(.5, .5);
        viewbox.RenderTransform = rotate;

        Children.Add(track);
        Children.Add(viewbox);

        // Turns once every 0.9 seconds, repeating forever.
        rotate.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty,
            new System.Windows.Media.Animation.DoubleAnimation(0, 360, System.TimeSpan.FromSeconds(.9))
            { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever });
    }
}
