/*
 * Drives a signature pad page that also shows proof-of-delivery details for each item. Touch
 * events build SkiaSharp paths in a SignatureViewModel, and the paint handler redraws those paths.
 * The static PodVm must be set before the page is constructed, because the constructor hands it to
 * the new view model and the lifecycle and paint code read it. OnAppearing restores earlier
 * strokes from PodVm and subscribes to clear requests. OnDisappearing writes the strokes back and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Touch;
using Cyritia.Main.Mobile.Driver.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Designs = Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Point = Microsoft.Maui.Graphics.Point;
using Item = Cyritia.Main.Mobile.Driver.Models.Item;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class SignaturePage
{

    //// Properties ////

    private Designs.Loader _designLoader = null;
    /// <summary>
    /// Resolved from DependencyService on first use and cached after that.
    /// </summary>
    private Designs.Loader DesignLoader
    {
        get
        {
            if (_designLoader == null)
            {
                _designLoader = DependencyService.Get<Designs.Loader>();
            }
            return _designLoader;
        }
    }
    private SignatureViewModel _vm = null;
    /// <summary>
    /// Static, so the proof-of-delivery state outlives any single page instance and carries strokes
    /// across visits.
    /// </summary>
    internal static ProofOfDeliveryViewModel PodVm = null;


    //// Constructor ////

    public SignaturePage()
    {
        NavigationPage.SetHasNavigationBar(this, true);
        InitializeComponent();

        _vm = new SignatureViewModel();
        _vm.ProofOfDeliveryViewModel = PodVm;
        BindingContext = _vm;
    }


    //// MAUI Events ////

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Cleared first so that appearing again does not stack duplicate grids.
        PODInfoStackLayout.Children.Clear();
        if (_vm.Items != null && _vm.Items.Count > 0)
        {
            foreach (Item item in _vm.Items)
            {
                //Render settings
                RenderSettings settings = new RenderSettings(
                    false,
                    true,
                    false,
                    "",
                    item.ShipmentViewModel,
                    null,
                    true,
                    default)
                {
                    BoxBackgroundColor = CyritiaColors.GrayNegative3 //OK color for that screen
                };
                Designs.Render render = new Designs.Render();
                // The design is looked up by the item's customer, service type and vehicle type
                // codes. Only its Pods section is rendered, at auto height.
                var grid = render.RenderDesign(DesignLoader.GetDesign(item.ViewModel.CUSTOMERCODE, item.ViewModel.SERVICETYPECODE, item.ViewModel.VEHICLETYPECODE, Designs.Loader.DesignSection.Pods).Pods, GridLength.Auto, settings);
                PODInfoStackLayout.Children.Add(grid);
                // Adds a thin separator between item grids but none after the last one.
                if (_vm.Items.Last() != item)
                {
                    var polygon = new Microsoft.Maui.Controls.Shapes.Polygon
                    {
                        HeightRequest = 1,
                        BackgroundColor = CyritiaColors.Gray2,
                        Margin = new Thickness(5, 0)
                    };
                    PODInfoStackLayout.Children.Add(polygon);
                }
            }
        }
        // Restores strokes from an earlier visit. The canvas background is made transparent and a
        // redraw is requested.
        if (PodVm.CompletedPaths != null && PodVm.CompletedPaths.Count > 0)
        {
            _vm.StartingSignature = PodVm.Signature;
            _vm.CompletedPaths = PodVm.CompletedPaths;
            CanvasView.BackgroundColor = Colors.Transparent;
            CanvasView.InvalidateSurface();
        }


        //Clear the pad when scan new ID
        WeakReferenceMessenger.Default.Register<ClearSignatureMessage>(this, (r, m) => ClearSignature());
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Saves the strokes to the static PodVm so the next page instance can restore them.
        PodVm.CompletedPaths = _vm.CompletedPaths;
        PodVm.Signature = _vm.StartingSignature;
        WeakReferenceMessenger.Default.Unregister<ClearSignatureMessage>(this);
    }


    //// External functionality ////

    public static SKPaint Paint = new SKPaint
    {
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Black,
        StrokeWidth = 9,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };
    /// <summary>
    /// Mutates the shared static Paint on every call, giving white strokes in dark theme and black
    /// otherwise.
    /// </summary>
    public static SKPaint GetPaint()
    {
        Paint.Color = Application.Current.RequestedTheme == AppTheme.Dark ? SKColors.White : SKColors.Black;
        return Paint;
    }

    /// <summary>
    /// Reads comma-separated integers in X,Y pairs. A "-1,-1" pair closes the current stroke and
    /// adds it to the result. A "0,0" pair is skipped. The first kept point starts a path and later
    /// points extend it. Example: "10,20,30,40,-1,-1" gives one path from (10,20) to (30,40).
    /// Points after the last "-1,-1" are not returned.
    /// </summary>
    public static List<SKPath> ConvertSignatureToPath(string POT_Signature)
    {
        List<SKPath> result = new List<SKPath>();
        string[] coordinates = POT_Signature.Split(',');
        var coordinatesIterator = coordinates.GetEnumerator();
        var path = new SKPath();
        try
        {
            while (coordinatesIterator.MoveNext())
            {
                int X = int.Parse(coordinatesIterator.Current.ToString());
                coordinatesIterator.MoveNext();
                int Y = int.Parse(coordinatesIterator.Current.ToString());
                if (X == -1 && Y == -1)
                {
                    result.Add(path);
                    path = new SKPath();
                }
                else
                {
                    if (X != 0 || Y != 0)
                    {
                        SKPoint point = new SKPoint(X, Y);
                        if (path.Points.Length == 0)
                        {
                            path.MoveTo(point);
                        }
                        else
                        {
                            path.LineTo(point);
                        }
                    }
                }
            }
        }
        catch (Exception x)
        {
            // Any unparsable value, including an empty string or an odd count of values, ends here
            // and yields null instead of a partial list.
            Util.LogError(x);
            return null;
        }
        return result;
    }

    /// <summary>
    /// Keeps one in-progress path per touch Id, which allows several fingers at once. Pressed
    /// starts a path, Moved extends it, Released moves it to the completed list, and Cancelled
    /// discards it.
    /// </summary>
    private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
    {
        switch (args.Type)
        {
            case TouchActionType.Pressed:
                // A repeated press for an Id that is already tracked is ignored.
                if (!_vm.InProgressPaths.ContainsKey(args.Id))
                {
                    SKPath path = new SKPath();
                    path.MoveTo(ConvertToPixel(args.Location));
                    _vm.InProgressPaths.Add(args.Id, path);
                    CanvasView.InvalidateSurface();
                }
                break;

            case TouchActionType.Moved:
                if (_vm.InProgressPaths.TryGetValue(args.Id, out SKPath movedPath))
                {
                    movedPath.LineTo(ConvertToPixel(args.Location));
                    CanvasView.InvalidateSurface();
                }
                break;

            case TouchActionType.Released:
                if (_vm.InProgressPaths.TryGetValue(args.Id, out SKPath releasedPath))
                {
                    _vm.CompletedPaths.Add(releasedPath);
                    _vm.InProgressPaths.Remove(args.Id);
                    CanvasView.InvalidateSurface();
                }
                break;

            case TouchActionType.Cancelled:
                if (_vm.InProgressPaths.ContainsKey(args.Id))
                {
                    _vm.InProgressPaths.Remove(args.Id);
                    CanvasView.InvalidateSurface();
                }
                break;
        }
    }

    private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        // Skips drawing when either view model or the surface info is missing.
        if ((PodVm == null) || (_vm == null) || (args == null) || (args.Info == null))//We dont know why, but it seems something is null sometime in this funcion!
        { return; }

        // Remembers the smallest canvas size seen as the normal size. When the canvas grows
        // taller, the extra height is stored and the strokes are moved once for each new
        // difference. Example: with a normal height of 800 and a new height of 1000, CanvasDiff
        // becomes 200, and a later paint at 1000 does not move them again.
        if (PodVm.NormalCanvasHeight == 0 || args.Info.Height < PodVm.NormalCanvasHeight)
        {
            PodVm.NormalCanvasHeight = args.Info.Height;
            PodVm.NormalCanvasWidth = args.Info.Width;
        }
        else if (PodVm.NormalCanvasHeight > 0)
        {
            if (args.Info.Height > PodVm.NormalCanvasHeight)
            {
                int diff = (int)(args.Info.Height - PodVm.NormalCanvasHeight);
                if (PodVm.CanvasDiff != diff)
                {
                    PodVm.CanvasDiff = diff;
                    _vm.MovePath(_vm.SignatureOffCenter);
                }
            }
        }
        SKCanvas canvas = args.Surface.Canvas;
        // The whole surface is redrawn each time, with in-progress strokes painted over completed
        // ones.
        canvas.Clear();
        foreach (SKPath path in _vm.CompletedPaths)
        {
            canvas.DrawPath(path, GetPaint());
        }
        foreach (SKPath path in _vm.InProgressPaths.Values)
        {
            canvas.DrawPath(path, GetPaint());
        }
    }

    private SKPoint ConvertToPixel(Point pt)
    {
        // Scales view coordinates to canvas pixels by the ratio of canvas size to view size.
        // Example: a 400-wide view over a 1200-pixel canvas maps x=100 to 300.
        return new SKPoint((float)(CanvasView.CanvasSize.Width * pt.X / CanvasView.Width),
                           (float)(CanvasView.CanvasSize.Height * pt.Y / CanvasView.Height));
    }

    public void ClearSignature()
    {
        // Only completed strokes are removed, so a stroke still being drawn survives. The saved
        // signature text is emptied in both view models.
        _vm.CompletedPaths.Clear();
        CanvasView.InvalidateSurface();
        PodVm.Signature = string.Empty;
        _vm.StartingSignature = string.Empty;
    }


    //********************** Show and Hide Legal Information **********************
    private void Button_Hide_Clicked(object sender, EventArgs e)
    {
        InfoFrame.IsVisible = !InfoFrame.IsVisible;
        InfoFrame.IsEnabled = !InfoFrame.IsEnabled;

        // When the legal info is hidden, the signature is flagged as off center and the strokes
        // are shifted to match.
        _vm.SignatureOffCenter = !InfoFrame.IsVisible;
        _vm.MovePath(_vm.SignatureOffCenter);
    }
}
