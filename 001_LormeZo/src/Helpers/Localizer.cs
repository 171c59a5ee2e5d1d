/*
 * Translates hard-coded UI strings when the app runs in English. Init registers class-wide
 * handlers for Loaded and SizeChanged on every FrameworkElement. The first of these events for an
 * element calls Translate, which rewrites literal text, headers, titles and tooltips through
 * L.TryTranslate and leaves bound or animated values alone. The Loc.Context attached property lets
 * the same source string translate differently by place, and TrConverter translates strings that
 * arrive through bindings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LormeZo.Helpers
{
    // แปลข้อความตายตัวในมาร์กอัปเป็นภาษาอังกฤษ
    // — ทำงานเฉพาะเมื่อใช้ภาษาอังกฤษ; ข้ามค่าที่ผูก (binding)
    public static class Localizer
    {
        private static bool _registered;
        private static readonly ConditionalWeakTable<FrameworkElement, object> Translated = new ConditionalWeakTable<FrameworkElement, object>();

        public static void Init()
        {
            if (_registered) return;
            // _registered stays false when the app is not in English, so a later Init call can
            // still register the handlers.
            if (!Core.Localization.L.IsEnglish) return;
            _registered = true;
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.SizeChangedEvent,
                new SizeChangedEventHandler(OnFirstLayout), true);
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent,
                new RoutedEventHandler(OnFirstLayout), true);
        }

        private static void OnFirstLayout(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement fe)) return;
            // Both events fire for most elements, and SizeChanged repeats; the table makes each
            // element translate once, and because it holds its keys weakly it does not keep closed
            // elements alive.
            if (Translated.TryGetValue(fe, out _)) return;
            Translated.Add(fe, null);
            Translate(fe);
        }

        // แปลข้อความของ element: Text, Tag, หัวคอลัมน์, Header, Content, Title และ ToolTip
        public static void Translate(FrameworkElement fe)
        {
            try
            {
                switch (fe)
                {
                    case TextBlock tb: Tr(tb, TextBlock.TextProperty); Inlines(tb.Inlines); break;
                    // Only the first matching case runs; a TextBox with an icon Tag skips only its
                    // Tag translation, and the checks after the switch still run.
                    case TextBox    tx when IsIcon(tx.Tag): break;
                    case TextBox    tx: Tr(tx, FrameworkElement.TagProperty); break;
                    case DataGrid   g:  foreach (var c in g.Columns) Tr(c, DataGridColumn.HeaderProperty); break;
                    case HeaderedItemsControl hic: Tr(hic, HeaderedItemsControl.HeaderProperty); break;
                }
                // These checks are independent of each other, so a Window, being a ContentControl,
                // gets both its Content and its Title translated.
                if (fe is HeaderedContentControl hcc) Tr(hcc, HeaderedContentControl.HeaderProperty);
                if (fe is ContentControl cc)          Tr(cc, ContentControl.ContentProperty);
                if (fe is Window w)                  Tr(w, Window.TitleProperty);
                Tr(fe, FrameworkElement.ToolTipProperty);
            }
            catch (Exception ex) { Core.AppEnv.Log("localizer: " + ex.Message); }
        }

        private static void Inlines(InlineCollection inlines)
        {
            // Runs are translated and Spans are recursed into; other inlines are left as they are.
            // The loop walks a copy of the collection.
            foreach (var inl in new System.Collections.Generic.List<Inline>(inlines))
            {
                if (inl is Run r)       Tr(r, Run.TextProperty);
                else if (inl is Span s) Inlines(s.Inlines);
            }
        }

        private static void Tr(DependencyObject d, DependencyProperty p)
        {
            var src = DependencyPropertyHelper.GetValueSource(d, p);
            if (src.IsExpression || src.IsAnimated) return;          // ผูก ({Binding}/ข้อมูล) → ตัดการแปลตรงนี้
            // Only values set directly on the element or by its parent template are translated;
            // values from styles, inheritance or defaults are left to their source.
            if (src.BaseValueSource != BaseValueSource.ParentTemplate && src.BaseValueSource != BaseValueSource.Local) return;
            // Non-string values, such as an element placed as content, are skipped.
            if (!(d.GetValue(p) is string s) || s.Length == 0 || IsIcon(s)) return;
            string ctx = Loc.GetContext(d);
            string translated = null;
            // A context-qualified key is tried first, then the plain string. For example, Context
            // "Filter" with "≤ {0}" looks up "Filter|≤ {0}", then "≤ {0}". If neither is found,
            // the value stays unchanged.
            if (ctx != null && Core.Localization.L.TryTranslate(ctx + "|" + s, out translated)) { d.SetValue(p, translated); return; }
            if (Core.Localization.L.TryTranslate(s, out translated)) { d.SetValue(p, translated); return; }
            HasThai(s);
        }

        private static bool IsIcon(object value)
        {
            // อักขระตัวเดียวในบล็อค Private Use Area = ไอคอน Segoe Fluent — ห้ามแปล
            return value is string s && s.Length > 0 && s.Length <= 2
                   && s[0] >= 0xE000 && s[0] <= 0xF8FF;
        }

        private static bool HasThai(string s) { foreach (char ch in s) if (ch >= 0x0E00 && ch <= 0x0E7F) return true; return false; }
    }

    // บริบทแปลสตริงซ้ำ เช่น "≤ {0}" มาได้จากหลายที่ แปลต่างกัน
    public static class Loc
    {
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached("Context", typeof(string), typeof(Loc), new PropertyMetadata(null));
        public static string GetContext(DependencyObject d) => (string)d.GetValue(ContextProperty);
        public static void  SetContext(DependencyObject d, string value) => d.SetValue(ContextProperty, value);
    }

    // {Binding X, Converter={StaticResource Tr}} หรือใส่คู่กับ StringFormat
    public sealed class TrConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is string s ? Core.Localization.L.T(s) : value;
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new System.NotSupportedException();
    }
}
