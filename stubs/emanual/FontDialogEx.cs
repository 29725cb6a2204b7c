// Stand-in for emanual.Wpf.Dialogs (the emanual font dialog library), which is not served here:
// a small working font dialog, built in code, with only the members that MainWindow.WpfFontDialog uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace emanual.Wpf.Dialogs
{
    public class ToolFont
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public string FontLanguage { get; set; }
    }

    public class FontDialogEx : Window
    {
        private readonly ListBox familyList = new ListBox { Width = 220, Height = 240, DisplayMemberPath = "Source" };
        private readonly TextBox sizeBox = new TextBox();
        private readonly ComboBox weightBox = NamedValues(typeof(FontWeights));
        private readonly ComboBox styleBox = NamedValues(typeof(FontStyles));
        private readonly ComboBox stretchBox = NamedValues(typeof(FontStretches));
        private readonly TextBlock sample = new TextBlock { Height = 90, Margin = new Thickness(0, 8, 0, 8) };
        private ToolFont font = new ToolFont { FontFamily = new FontFamily("Segoe UI"), FontSize = 12 };

        public FontDialogEx()
        {
            Title = "フォント";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            familyList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            Loaded += (sender, e) =>
            {
                if (familyList.SelectedItem != null)
                    familyList.ScrollIntoView(familyList.SelectedItem);
            };
            familyList.SelectionChanged += (sender, e) => Chosen();
            sizeBox.TextChanged += (sender, e) => Chosen();
            weightBox.SelectionChanged += (sender, e) => Chosen();
            styleBox.SelectionChanged += (sender, e) => Chosen();
            stretchBox.SelectionChanged += (sender, e) => Chosen();

            StackPanel options = new StackPanel { Width = 160, Margin = new Thickness(8, 0, 0, 0) };
            foreach ((string caption, Control control) in new (string, Control)[]
                { ("サイズ", sizeBox), ("太さ", weightBox), ("スタイル", styleBox), ("幅", stretchBox) })
            {
                options.Children.Add(new Label { Content = caption });
                options.Children.Add(control);
            }

            Button okButton = new Button { Content = "OK", Width = 75, IsDefault = true };
            okButton.Click += (sender, e) => DialogResult = true;
            Button cancelButton = new Button { Content = "キャンセル", Width = 75, IsCancel = true, Margin = new Thickness(8, 0, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel choices = new StackPanel { Orientation = Orientation.Horizontal };
            choices.Children.Add(familyList);
            choices.Children.Add(options);

            StackPanel root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(choices);
            root.Children.Add(new Border { Child = sample, BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray, Margin = new Thickness(0, 8, 0, 8) });
            root.Children.Add(buttons);
            Content = root;
        }

        // the starting values; the dialog's choices are written back into it
        public ToolFont Font
        {
            get => font;
            set
            {
                font = value;
                familyList.SelectedItem = ((IEnumerable<FontFamily>)familyList.ItemsSource).FirstOrDefault(
                    f => f.Source == value.FontFamily.Source || f.FamilyNames.Values.Contains(value.FontFamily.Source));
                sizeBox.Text = value.FontSize.ToString();
                weightBox.SelectedItem = value.FontWeight;
                styleBox.SelectedItem = value.FontStyle;
                stretchBox.SelectedItem = value.FontStretch;
                Chosen();
            }
        }

        public string SampleText
        {
            get => sample.Text;
            set => sample.Text = value;
        }

        public void SetPropertyToTargetObject(object target)
        {
            DependencyObject d = (DependencyObject)target;
            d.SetValue(TextElement.FontFamilyProperty, font.FontFamily);
            d.SetValue(TextElement.FontSizeProperty, font.FontSize);
            d.SetValue(TextElement.FontWeightProperty, font.FontWeight);
            d.SetValue(TextElement.FontStyleProperty, font.FontStyle);
            d.SetValue(TextElement.FontStretchProperty, font.FontStretch);
        }

        // the distinct values of FontWeights, FontStyles or FontStretches
        private static ComboBox NamedValues(Type holder)
        {
            return new ComboBox
            {
                ItemsSource = holder.GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Select(p => p.GetValue(null)).Distinct().ToList()
            };
        }

        private void Chosen()
        {
            if (familyList.SelectedItem is FontFamily family)
                font.FontFamily = family;
            if (double.TryParse(sizeBox.Text, out double size) && size > 0)
                font.FontSize = size;
            if (weightBox.SelectedItem is FontWeight weight)
                font.FontWeight = weight;
            if (styleBox.SelectedItem is FontStyle style)
                font.FontStyle = style;
            if (stretchBox.SelectedItem is FontStretch stretch)
                font.FontStretch = stretch;
            SetPropertyToTargetObject(sample);
        }
    }
}
