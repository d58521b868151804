/*
 * Newtonsoft.Json classes that mirror a Google Directions JSON response, with each JsonProperty
 * attribute mapping a snake_case JSON key to a PascalCase property. The shapes nest from the root
 * GoogleDirection into Routes, each Route into Legs, and each Leg into Steps, while Bounds,
 * Distance, Duration, the locations and the polylines are leaf objects. A key absent from the JSON
 * leaves its property at the default value: null for references and lists, and 0 for int and
 * double. There is no logic or validation here, so callers must check Status and null lists
 * themselves.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.Models.GoogleDirections
{
    public class GeocodedWaypoint
    {
        [JsonProperty("geocoder_status")]
        public string GeocoderStatus { get; set; }
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }
        [JsonProperty("types")]
        public IList<string> Types { get; set; }
    }

    /// <summary>
    /// Northeast and Southwest have the same lat/lng shape; Bounds holds one of each as two
    /// opposite corners.
    /// </summary>
    public class Northeast
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }
        [JsonProperty("lng")]
        public double Lng { get; set; }
    }

    public class Southwest
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }
        [JsonProperty("lng")]
        public double Lng { get; set; }
    }

    public class Bounds
    {
        [JsonProperty("northeast")]
        public Northeast Northeast { get; set; }
        [JsonProperty("southwest")]
        public Southwest Southwest { get; set; }
    }

    /// <summary>
    /// Text is a display string and Value the integer amount; a missing value deserializes to 0.
    /// </summary>
    public class DistanceOp
    {
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class Duration
    {
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// EndLocation and StartLocation share the lat/lng shape but are separate types, so neither can
    /// be assigned to the other.
    /// </summary>
    public class EndLocation
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }
        [JsonProperty("lng")]
        public double Lng { get; set; }
    }

    public class StartLocation
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }
        [JsonProperty("lng")]
        public double Lng { get; set; }
    }

    /// <summary>
    /// Points holds the encoded polyline string as received; nothing in these classes decodes it
    /// into coordinates.
    /// </summary>
    public class Polyline
    {
        [JsonProperty("points")]
        public string Points { get; set; }
    }

    public class Step
    {
        [JsonProperty("distance")]
        public DistanceOp Distance { get; set; }
        [JsonProperty("duration")]
        public Duration Duration { get; set; }

        [JsonProperty("end_location")]
        public EndLocation EndLocation { get; set; }

        [JsonProperty("html_instructions")]
        public string HtmlInstructions { get; set; }
        [JsonProperty("polyline")]
        public Polyline Polyline { get; set; }
        [JsonProperty("start_location")]
        public StartLocation StartLocation { get; set; }
        [JsonProperty("travel_mode")]
        public string TravelMode { get; set; }
        [JsonProperty("maneuver")]
        public string Maneuver { get; set; }
    }

    public class Leg
    {
        [JsonProperty("distance")]
        public DistanceOp Distance { get; set; }
        [JsonProperty("duration")]
        public Duration Duration { get; set; }
        [JsonProperty("end_address")]
        public string EndAddress { get; set; }
        [JsonProperty("end_location")]
        public EndLocation EndLocation { get; set; }
        [JsonProperty("start_address")]
        public string StartAddress { get; set; }
        [JsonProperty("start_location")]
        public StartLocation StartLocation { get; set; }
        [JsonProperty("steps")]
        public IList<Step> Steps { get; set; }
        /// <summary>
        /// These IList&lt;object&gt; members are not modelled, so Newtonsoft fills them with raw
        /// JSON tokens such as JObject or JValue.
        /// </summary>
        [JsonProperty("traffic_speed_entry")]
        public IList<object> TrafficSpeedEntry { get; set; }
        [JsonProperty("via_waypoint")]
        public IList<object> ViaWaypoint { get; set; }
    }

    public class OverviewPolyline
    {
        [JsonProperty("points")]
        public string Points { get; set; }
    }

    public class Route
    {
        [JsonProperty("bounds")]
        public Bounds Bounds { get; set; }
        [JsonProperty("copyrights")]
        public string Copyrights { get; set; }
        [JsonProperty("legs")]
        public IList<Leg> Legs { get; set; }
        [JsonProperty("overview_polyline")]
        public OverviewPolyline OverviewPolyline { get; set; }
        [JsonProperty("summary")]
        public string Summary { get; set; }
        [JsonProperty("warnings")]
        public IList<object> Warnings { get; set; }
        [JsonProperty("waypoint_order")]
        public IList<object> WaypointOrder { get; set; }
    }

    /// <summary>
    /// Root of the deserialized response; Status is kept as a plain string and is never compared
    /// against anything here.
    /// </summary>
    public class GoogleDirection
    {
        [JsonProperty("geocoded_waypoints")]
        public IList<GeocodedWaypoint> GeocodedWaypoints { get; set; }
        [JsonProperty("routes")]
        public IList<Route> Routes { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
