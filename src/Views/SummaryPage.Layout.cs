/*
 * Builds the summary page in code as three collapsible sections whose text, expansion and
 * visibility come from bindings to the page's context.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using zendavio.time.Converter;
using zendavio.time.Views.CustomControl;

namespace zendavio.time.Views
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Each section's empty label and booking list bind to one flag, the list through an
        /// inverter, so only one shows.
        /// </summary>
        void InitializeComponent()
        {
            Shell.SetNavBarIsVisible(this, false);

            // Time section
            var timeTitle = new Label();
            timeTitle.SetBinding(Label.TextProperty, new Binding("TimeInfo"));

            var saldoGrid = new Grid();
            foreach (var rowPath in new[] { "SaldoRow1", "SaldoRow2", "SaldoRow3" })
            {
                var row = new RowDefinition();
                row.SetBinding(RowDefinition.HeightProperty, new Binding(rowPath));
                saldoGrid.RowDefinitions.Add(row);
            }
            saldoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            saldoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var green = (Color)Application.Current.Resources["Green"];
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.FirstOrderSaldoTitel", 0, 0, null));
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.SecondOrderSaldoTitel", 1, 0, green));
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.ThirdOrderSaldoTitel", 2, 0, null));
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.FirstOrderSaldoInfo", 0, 1, null));
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.SecondOrderSaldoInfo", 1, 1, green));
            saldoGrid.Children.Add(CreateSaldoLabel("SaldoModel.ThirdOrderSaldoInfo", 2, 1, null));

            var saldoSeparator = new Microsoft.Maui.Controls.Shapes.Line
            {
                X2 = 500,
                StrokeThickness = 1,
                MinimumHeightRequest = 1,
                HeightRequest = 1,
                Stroke = Brush.Gray,
                Margin = new Thickness(0, 20, 1, 10)
            };

            var timeContent = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 260,
                MaximumHeightRequest = 260,
                WidthRequest = 300,
                Children =
                {
                    saldoGrid,
                    saldoSeparator,
                    CreateEmptyLabel("TimeIsEmpty"),
                    CreateBookingList("TimeIsEmpty", "TimeBookings", 40, new DataTemplate(() => CreateBookingCell(null)))
                }
            };

            var timeExpander = new Expander
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 0, 30, 0),
                Header = CreateSectionHeader(timeTitle, "TimeIsExpanded", new Thickness(0, 20, 0, 10)),
                Content = timeContent
            };
            timeExpander.SetBinding(Expander.IsExpandedProperty, new Binding("TimeIsExpanded"));

            // Production data section
            var bdeTitle = new Label();
            bdeTitle.SetBinding(Label.TextProperty, new Binding("BdeInfo"));

            var bdeList = CreateBookingList("BdeIsEmpty", "BdeBookings", 80, new DataTemplate(() => CreateBookingCell(12)));
            bdeList.Margin = new Thickness(0);

            var bdeContent = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 220,
                MaximumHeightRequest = 220,
                WidthRequest = 300,
                Children =
                {
                    CreateEmptyLabel("BdeIsEmpty"),
                    bdeList
                }
            };

            var bdeExpander = new Expander
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 0, 30, -10),
                Header = CreateSectionHeader(bdeTitle, "BdeIsExpanded", new Thickness(0, 0, 0, 20)),
                Content = bdeContent
            };
            bdeExpander.SetBinding(Expander.IsExpandedProperty, new Binding("BdeIsExpanded"));
            bdeExpander.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBde"));

            // Imprint section
            var impressumTitle = new Label { Text = global::zendavio.time.Resources.Languages.Languages.impressumTitle };

            var impressumGrid = new Grid { RowSpacing = 0 };
            foreach (var height in new[] { 20d, 20d, 35d, 20d, 20d, 20d, 20d, 20d, 20d, 20d, 20d, 20d })
            {
                impressumGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            }

            var versionLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.None };
            versionLabel.SetBinding(Label.TextProperty, new Binding("VersionAndBuild"));
            Grid.SetRow(versionLabel, 1);

            var logo = new Image
            {
                Margin = new Thickness(-8),
                Source = ImageSource.FromFile("logo_zendavio.png"),
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 45,
                WidthRequest = 110,
                MinimumHeightRequest = 45,
                MinimumWidthRequest = 110
            };
            Grid.SetRow(logo, 2);

            var websiteLabel = CreateImpressumLabel("http://zendavio.example", 11, FontAttributes.None);
            websiteLabel.TextType = TextType.Html;

            impressumGrid.Children.Add(CreateImpressumLabel("RENNOVAN Time App", 0, FontAttributes.Bold));
            impressumGrid.Children.Add(versionLabel);
            impressumGrid.Children.Add(logo);
            impressumGrid.Children.Add(CreateImpressumLabel("Zendavio Datensysteme GmbH", 3, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel("Musterweg 1", 4, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel("00000 Musterstadt", 5, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel("Germany", 6, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel(global::zendavio.time.Resources.Languages.Languages.impressumContactHeadline, 7, FontAttributes.Bold));
            impressumGrid.Children.Add(CreateImpressumLabel("Tel.: +49 000 00000-000", 8, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel("Fax.: +49 000 00000-001", 9, FontAttributes.None));
            impressumGrid.Children.Add(CreateImpressumLabel("info@zendavio.example", 10, FontAttributes.None));
            impressumGrid.Children.Add(websiteLabel);

            var impressumContent = new StackLayout
            {
                Margin = new Thickness(20, -10, 20, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 260,
                Children = { impressumGrid }
            };

            var impressumExpander = new Expander
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 0, 30, 0),
                IsVisible = true,
                Header = CreateSectionHeader(impressumTitle, "ImpressumIsExpanded", new Thickness(0, 0, 0, 20)),
                Content = impressumContent
            };
            impressumExpander.SetBinding(Expander.IsExpandedProperty, new Binding("ImpressumIsExpanded"));

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new HeaderControl(),
                    timeExpander,
                    bdeExpander,
                    impressumExpander
                }
            };

            Frame CreateSectionHeader(Label title, string isExpandedPath, Thickness margin)
            {
                title.VerticalOptions = LayoutOptions.Center;
                title.FontAttributes = FontAttributes.Bold;
                Grid.SetColumn(title, 0);

                var arrow = new Image
                {
                    Source = ImageSource.FromFile("dreieck.png"),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(arrow, 1);
                arrow.SetBinding(VisualElement.RotationProperty, new Binding(isExpandedPath) { Converter = new Bool2Degree() });

                return new Frame
                {
                    Margin = margin,
                    HeightRequest = 50,
                    MinimumHeightRequest = 30,
                    Padding = new Thickness(10),
                    Content = new Grid
                    {
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                        Children = { title, arrow }
                    }
                };
            }

            Label CreateSaldoLabel(string path, int row, int column, Color textColor)
            {
                var label = new Label { FontAttributes = FontAttributes.Bold };
                if (column == 1)
                {
                    label.HorizontalTextAlignment = TextAlignment.End;
                }
                if (textColor != null)
                {
                    label.TextColor = textColor;
                }
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, new Binding(path));
                return label;
            }

            Label CreateEmptyLabel(string isEmptyPath)
            {
                var label = new Label
                {
                    Text = "- keine Daten vorhanden -",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding(isEmptyPath));
                return label;
            }

            ListView CreateBookingList(string isEmptyPath, string itemsPath, int rowHeight, DataTemplate itemTemplate)
            {
                var list = new ListView
                {
                    SelectionMode = ListViewSelectionMode.None,
                    RowHeight = rowHeight,
                    ItemTemplate = itemTemplate
                };
                list.SetBinding(VisualElement.IsVisibleProperty, new Binding(isEmptyPath) { Converter = new InvertedBoolConverter() });
                list.SetBinding(ListView.ItemsSourceProperty, new Binding(itemsPath));
                return list;
            }

            ViewCell CreateBookingCell(double? fontSize)
            {
                var time = new Label { HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Center };
                time.SetBinding(Label.TextProperty, new Binding("Time"));
                Grid.SetColumn(time, 0);

                var description = new Label { HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center };
                description.SetBinding(Label.TextProperty, new Binding("TypeDeclaration"));
                Grid.SetColumn(description, 1);

                if (fontSize.HasValue)
                {
                    time.FontSize = fontSize.Value;
                    description.FontSize = fontSize.Value;
                }

                var separator = new Image
                {
                    Source = ImageSource.FromFile("linie.png"),
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 1,
                    MinimumHeightRequest = 1,
                    Opacity = 0.25
                };
                Grid.SetColumnSpan(separator, 2);
                separator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BP"));

                var content = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(100) }, new ColumnDefinition() },
                    Children = { time, description, separator }
                };
                content.SetBinding(View.MarginProperty, new Binding("BP") { Converter = new BooleanToThicknessConverter() });
                var commentTap = new TapGestureRecognizer();
                commentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DisplayComment"));
                content.GestureRecognizers.Add(commentTap);
                content.SetBinding(VisualElement.IsEnabledProperty, new Binding("HasComment"));

                return new ViewCell
                {
                    View = new Grid
                    {
                        Padding = new Thickness(10, 10, 10, 10),
                        BackgroundColor = Colors.Transparent,
                        Children = { content }
                    }
                };
            }

            Label CreateImpressumLabel(string text, int row, FontAttributes attributes)
            {
                var label = new Label { Text = text, FontSize = 14, FontAttributes = attributes };
                Grid.SetRow(label, row);
                return label;
            }
        }
    }
}
