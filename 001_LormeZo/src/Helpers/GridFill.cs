using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LormeZo.Helpers
{
    // คอลัมน์ที่ระบุกินความกว้างที่คอลัมน์อื่นเหลือไว้
    public static class GridFill
    {
        public static void Attach(DataGrid grid, DataGridColumn fill) => grid.SizeChanged += (_, _) =>
        {
            double others = grid.Columns.Where(c => c != fill && c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
            // Leaves room for the vertical scroll bar and the grid's border.
            fill.Width = Math.Max(fill.MinWidth, grid.ActualWidth - others - SystemParameters.VerticalScrollBarWidth - 4);
        };
    }
}
