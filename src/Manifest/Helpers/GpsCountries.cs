/*
 * Loads country borders from the ne_10m_admin_0_countries shapefile into a shared static feature
 * list. It answers whether a GPS position lies inside a country or, failing that, which country
 * border is nearest. Init must run first; until then the lookup returns a fixed not-initialized
 * message.
 */
using ACL.UI;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MainApp.Manifest.Helpers;

//Requirements:
// * nuget packages (NetTopologySuite, NetTopologySuite.IO.ShapeFile)
// * ne_10m_admin_0_countries.{shp,shx,dbf}
//     Download: https://www.naturalearthdata.com/downloads/10m-cultural-vectors/

class GpsCountries
{
    /// <summary>
    /// Stays null until Init runs. Each entry keeps one shape record's geometry and all of its
    /// field values.
    /// </summary>
    static List<Feature>? Features;
    
    public static void Init()
    {
        var candidatePaths = Manager.Application.GetApplicationRelativePaths("ne_10m_admin_0_countries.shp");
        
        string? shpFilePath = null;
        // Each existing candidate overwrites the previous one, so the last existing path in the
        // list wins.
        foreach (var file in candidatePaths)
            if(File.Exists(file))
                shpFilePath = file;
                    
        using var shapeFileDataReader = Shapefile.OpenRead(shpFilePath, new() { Factory = GeometryFactory.Default });

        var header = (NumFields: shapeFileDataReader.Fields.Count, NumRecords: shapeFileDataReader.RecordCount);
        var names = new string[header.NumFields];

        Features = new(header.NumRecords);

        // Get the field names
        for (var i = 0; i < names.Length; i++)
        {
            names[i] = shapeFileDataReader.Fields[i].Name;
        }

        // Read all the data from file, using the field names as keys into
        // the attributes table.
        while (shapeFileDataReader.Read())
        {
            var attributes = new AttributesTable();
            // The attribute keys are the field names read above, which is how the lookup later
            // finds the ADMIN column.
            for (var i = 0; i < names.Length; i++)
            {
                attributes.Add(names[i], shapeFileDataReader.Fields[i].Value);
            }

            Features.Add(new Feature(shapeFileDataReader.Geometry, attributes));
        }
    }
    
    /// <returns>null if no country borders are loaded</returns>
    public static string? GetExactOrNearestCountry(decimal latitude, decimal longitude)
    {
        if(Features == null)
            return "GpsCountries not initialized";
        
        // Point takes X then Y, so longitude goes first.
        var point = new Point((double)longitude, (double)latitude);
            
        var distances = new List<(double distance, string country)>();
        foreach (var feature in Features)
        {
            var country = feature.Attributes["ADMIN"].ToString();
                    
            if (feature.Geometry.Contains(point))
                return $"in {country}";

            distances.Add((feature.Geometry.Distance(point), country));
        }
                
        // Distances are in the shapefile's coordinate units. With no features the list is empty
        // and FirstOrDefault yields (0, null), which the check below turns into null.
        var (distance, nearestCountry) = distances.OrderBy(t => t.distance).FirstOrDefault();
                
        //Nothing found => no border is loaded
        if(distance == 0 && nearestCountry == null)
            return null;
                
        return $"Check Coordinates again! Near {nearestCountry} ({distance})";
    }
}
