/*
 * Builds the main page's view tree in code: a full-screen map with a bottom bar of ad views and a
 * menu, plus three hidden overlay panels for rating a visit, editing a visit and filtering places.
 * InitializeComponent stacks these in one AbsoluteLayout, and each builder stores the controls
 * that click handlers may need to reach in fields. Shared helpers give the panels the same shape:
 * CreateOverlayBox makes the translucent strip at the top, AddStarColumns splits a grid into equal
 * columns, and PlaceInGrid positions each child. Buttons that share one Clicked handler are told
 * apart by their ClassId strings.
 */
using System;
using ScratchMap.Models;
using ScratchMap.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ScratchMap
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Ten hex colors, one per star column of the rating grid's lower row. CreateRatingBox
        /// places index i in column i, so the count must stay equal to the ten columns it creates.
        /// </summary>
        private static readonly string[] RatingColors =
        {
            "#B13B27", "#DF573D", "#E47971", "#ECAAA7", "#FEF484",
            "#EFE84F", "#CEC03E", "#81BC74", "#52A04F", "#498F47"
        };

        /// <summary>
        /// Created in CreateMainLayout with a fixed starting region, a hybrid map type and the
        /// user's location shown.
        /// </summary>
        private CustomMap map;
        private ActivityIndicator adViewLoad;
        private AdMobView adView;
        private AdBannerView adBannerView;
        private MenuBar MenuBar;
        private StackLayout boxVisitRating;
        private StackLayout boxVisitEditing;
        /// <summary>
        /// The three visit-state buttons below all sit in cell (0,0) of the editing grid and start
        /// hidden, so what shows there depends on which one is made visible.
        /// </summary>
        private ImageButton viewVisitMinus;
        private ImageButton viewVisitAverage;
        private ImageButton viewVisitPlus;
        private ImageButton viewVisitIsRealVisit;
        private Label lblNameVisitEditing;
        /// <summary>
        /// Tag-editing buttons. Their ClassIds are 1, 2, 4, 8, 16 and 32, each a distinct power of
        /// two, so no two tags share a bit.
        /// </summary>
        private ImageButton tagInteresting;
        private ImageButton tagChild;
        private ImageButton tagPhoto;
        private ImageButton tagFood;
        private ImageButton tagHotel;
        private ImageButton tagShop;
        private StackLayout boxFilters;
        private ImageButton filterTypeMe;
        private ImageButton filterTypeWorlds;
        private ImageButton filterTypeFriends;
        private StackLayout filterListFriends;
        /// <summary>
        /// Filter tag buttons reuse the same ClassIds and images as the editing tags but are wired
        /// to TagFilter_Clicked instead.
        /// </summary>
        private ImageButton filterInteresting;
        private ImageButton filterChild;
        private ImageButton filterPhoto;
        private ImageButton filterFood;
        private ImageButton filterHotel;
        private ImageButton filterShop;

        /// <summary>
        /// The "ImgButton" key must be in the application resources before the page is built,
        /// because the dictionary indexer fails on a missing key. Children of an AbsoluteLayout
        /// draw in the order they are added, so the three overlays, added after the main layout,
        /// cover the top of the map when shown.
        /// </summary>
        private void InitializeComponent()
        {
            var imgButtonStyle = (Style)Application.Current.Resources["ImgButton"];

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.FromHex("#333333");

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(CreateMainLayout());
            rootLayout.Children.Add(CreateRatingBox(imgButtonStyle));
            rootLayout.Children.Add(CreateEditingBox(imgButtonStyle));
            rootLayout.Children.Add(CreateFiltersBox(imgButtonStyle));

            Content = rootLayout;
        }

        private View CreateMainLayout()
        {
            var mainLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };
            // Bounds (0, 0, 1, 1) with all values proportional make the main layout fill the whole
            // page under the overlays.
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            // The span of 0.1 in both latitude and longitude sets the initial zoom around the
            // fixed start position.
            map = new CustomMap(new MapSpan(new Position(50.4456913, 30.528474), 0.1, 0.1))
            {
                MapType = MapType.Hybrid,
                IsShowingUser = true
            };
            mainLayout.Children.Add(map);

            var bottomBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(0)
            };

            // The spinner starts visible and running, and the banner starts hidden. AdMobView is
            // handed both through Loader and MyBanner.
            adViewLoad = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                IsVisible = true,
                Margin = new Thickness(30)
            };
            adBannerView = new AdBannerView { IsVisible = false };
            adView = new AdMobView
            {
                Loader = adViewLoad,
                MyBanner = adBannerView
            };
            MenuBar = new MenuBar();
            // The menu's Add and Filter clicks are the entry points into place creation and the
            // filter overlay.
            MenuBar.AddClicked += OnAddPlace;
            MenuBar.FilterClicked += MenuBar_FilterClicked;

            // Children stack top to bottom in this order, so the MenuBar always sits at the very
            // bottom, under the ad area.
            bottomBar.Children.Add(adViewLoad);
            bottomBar.Children.Add(adView);
            bottomBar.Children.Add(adBannerView);
            bottomBar.Children.Add(MenuBar);

            mainLayout.Children.Add(bottomBar);
            return mainLayout;
        }

        private View CreateRatingBox(Style imgButtonStyle)
        {
            // A 125-unit overlay. On iOS the grid below is pushed down by a 35 top margin, leaving
            // 90 for its 60 and 20 rows.
            boxVisitRating = CreateOverlayBox(125);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                Margin = PlatformTopMargin(35)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            AddStarColumns(grid, 10);

            // The spans 3 + 4 + 3 cover all ten columns. The three buttons share
            // RatingButton_Clicked, so their ClassIds "-2", "0" and "2" are what tells them apart.
            AddRatingButton(grid, imgButtonStyle, "Minus", 0, 3, "-2");
            AddRatingButton(grid, imgButtonStyle, "Average", 3, 4, "0");
            AddRatingButton(grid, imgButtonStyle, "Pluse", 7, 3, "2");

            // Fills the 20-high second row with one colored cell per column, giving a ten-step
            // strip under the buttons.
            for (int i = 0; i < RatingColors.Length; i++)
            {
                var box = new BoxView { BackgroundColor = Color.FromHex(RatingColors[i]) };
                PlaceInGrid(grid, box, 1, i);
            }

            boxVisitRating.Children.Add(grid);
            return boxVisitRating;
        }

        /// <summary>
        /// Places the button in row 0 at the given column and span. Its ClassId is the only value
        /// that identifies which rating was pressed.
        /// </summary>
        private void AddRatingButton(Grid grid, Style imgButtonStyle, string source, int column, int columnSpan, string classId)
        {
            var button = new ImageButton
            {
                Source = source,
                Style = imgButtonStyle,
                ClassId = classId
            };
            button.Clicked += RatingButton_Clicked;
            PlaceInGrid(grid, button, 0, column, columnSpan);
        }

        private View CreateEditingBox(Style imgButtonStyle)
        {
            // Rows are 35 for the state and remove buttons, a star row for the place name, 15 for
            // the tag caption and 50 for the tag buttons, across six equal columns.
            boxVisitEditing = CreateOverlayBox(195);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = PlatformTopMargin(30)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            AddStarColumns(grid, 6);

            // All three share cell (0,0), so their sizes overlap rather than lay out side by side.
            viewVisitMinus = CreateVisitStateButton(imgButtonStyle, "Minus");
            PlaceInGrid(grid, viewVisitMinus, 0, 0);
            viewVisitAverage = CreateVisitStateButton(imgButtonStyle, "Average");
            PlaceInGrid(grid, viewVisitAverage, 0, 0);
            viewVisitPlus = CreateVisitStateButton(imgButtonStyle, "Pluse");
            PlaceInGrid(grid, viewVisitPlus, 0, 0);
            viewVisitIsRealVisit = CreateVisitStateButton(imgButtonStyle, "gps");
            PlaceInGrid(grid, viewVisitIsRealVisit, 0, 1);

            var removeButton = new ImageButton
            {
                Style = imgButtonStyle,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(2),
                Source = "ic_remove"
            };
            removeButton.Clicked += Remove_Clicked;
            // Column 5 with End alignment pushes the remove button to the right edge of the grid.
            PlaceInGrid(grid, removeButton, 0, 5);

            lblNameVisitEditing = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Spanning all six columns lets a long name wrap across the full width of the star
            // row.
            PlaceInGrid(grid, lblNameVisitEditing, 1, 0, 6);

            var tagTitle = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Text = ScratchMap.Localization.Resources.TagEditTitle,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            PlaceInGrid(grid, tagTitle, 2, 0, 6);

            // Each tag button starts with its "_dis" image, and all six share TagEdit_Clicked,
            // which must rely on the ClassId to know which tag was pressed.
            tagInteresting = AddTagButton(grid, imgButtonStyle, 3, 0, "1", "interesting_dis", TagEdit_Clicked);
            tagChild = AddTagButton(grid, imgButtonStyle, 3, 1, "2", "child_dis", TagEdit_Clicked);
            tagPhoto = AddTagButton(grid, imgButtonStyle, 3, 2, "4", "photo_dis", TagEdit_Clicked);
            tagFood = AddTagButton(grid, imgButtonStyle, 3, 3, "8", "food_dis", TagEdit_Clicked);
            tagHotel = AddTagButton(grid, imgButtonStyle, 3, 4, "16", "hotel_dis", TagEdit_Clicked);
            tagShop = AddTagButton(grid, imgButtonStyle, 3, 5, "32", "shop_dis", TagEdit_Clicked);

            boxVisitEditing.Children.Add(grid);
            return boxVisitEditing;
        }

        /// <summary>
        /// Every state button is created hidden, so none shows in the editing panel until code
        /// makes it visible.
        /// </summary>
        private static ImageButton CreateVisitStateButton(Style imgButtonStyle, string source)
        {
            return new ImageButton
            {
                Style = imgButtonStyle,
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = new Thickness(2),
                Source = source
            };
        }

        private View CreateFiltersBox(Style imgButtonStyle)
        {
            // Rows are 50 for the three type buttons, a star row for the friends list and 50 for
            // the tag filters.
            boxFilters = CreateOverlayBox(175);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = PlatformTopMargin(30)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            AddStarColumns(grid, 6);

            // Columns 0, 2 and 4, each with a span of 2, split the six columns into three equal
            // thirds.
            filterTypeMe = AddTypeFilterButton(grid, imgButtonStyle, 0, "me", "me_dis");
            filterTypeWorlds = AddTypeFilterButton(grid, imgButtonStyle, 2, "words", "words_dis");
            filterTypeFriends = AddTypeFilterButton(grid, imgButtonStyle, 4, "friends", "friends_dis");

            // The friends list starts hidden and sits inside a horizontal ScrollView spanning all
            // six columns, so a list wider than the screen can be scrolled.
            filterListFriends = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };
            var friendsScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(0),
                Content = filterListFriends
            };
            PlaceInGrid(grid, friendsScroll, 1, 0, 6);

            filterInteresting = AddTagButton(grid, imgButtonStyle, 2, 0, "1", "interesting_dis", TagFilter_Clicked);
            filterChild = AddTagButton(grid, imgButtonStyle, 2, 1, "2", "child_dis", TagFilter_Clicked);
            filterPhoto = AddTagButton(grid, imgButtonStyle, 2, 2, "4", "photo_dis", TagFilter_Clicked);
            filterFood = AddTagButton(grid, imgButtonStyle, 2, 3, "8", "food_dis", TagFilter_Clicked);
            filterHotel = AddTagButton(grid, imgButtonStyle, 2, 4, "16", "hotel_dis", TagFilter_Clicked);
            filterShop = AddTagButton(grid, imgButtonStyle, 2, 5, "32", "shop_dis", TagFilter_Clicked);

            boxFilters.Children.Add(grid);
            return boxFilters;
        }

        /// <summary>
        /// Kept as an instance method because it subscribes the instance handler
        /// TypeFilter_Clicked, which a static method could not reference without an instance.
        /// </summary>
        private ImageButton AddTypeFilterButton(Grid grid, Style imgButtonStyle, int column, string classId, string source)
        {
            var button = new ImageButton
            {
                Style = imgButtonStyle,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(7),
                ClassId = classId,
                Source = source
            };
            button.Clicked += TypeFilter_Clicked;
            PlaceInGrid(grid, button, 0, column, 2);
            return button;
        }

        /// <summary>
        /// Static because the handler is passed in, which lets the editing and filtering panels
        /// reuse it with different Clicked targets.
        /// </summary>
        private static ImageButton AddTagButton(Grid grid, Style imgButtonStyle, int row, int column, string classId, string source, EventHandler clicked)
        {
            var button = new ImageButton
            {
                Style = imgButtonStyle,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(2),
                ClassId = classId,
                Source = source
            };
            button.Clicked += clicked;
            PlaceInGrid(grid, button, row, column);
            return button;
        }

        private static StackLayout CreateOverlayBox(double height)
        {
            // The color is a light grey at 0.6 alpha, so the map stays partly visible behind a
            // shown panel. Each box starts hidden.
            var box = new StackLayout
            {
                BackgroundColor = new Color(0.8, 0.8, 0.8, 0.6),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                IsVisible = false
            };
            // The x, y and width values are proportional, so the box sits at the top-left and
            // spans the full width. The height stays absolute: CreateOverlayBox(175) gives a
            // full-width strip 175 units tall.
            AbsoluteLayout.SetLayoutBounds(box, new Rectangle(0, 0, 1, height));
            AbsoluteLayout.SetLayoutFlags(box, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            return box;
        }

        private static Thickness PlatformTopMargin(double iosTop)
        {
            // Only iOS gets the top offset; every other platform gets a zero margin.
            return Device.RuntimePlatform == Device.iOS ? new Thickness(0, iosTop, 0, 0) : new Thickness(0);
        }

        private static void AddStarColumns(Grid grid, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Star widths share the space equally, so with ten columns each gets a tenth of
                // the grid's width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
        }

        private static void PlaceInGrid(Grid grid, View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            // A span of 1 is the Grid default, so the span is set only when it is wider.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }
            // The attached row and column values are set before the view is added, so the grid
            // places the view in its cell when it is inserted.
            grid.Children.Add(view);
        }
    }
}
