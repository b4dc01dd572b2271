/*
 * Jobs 8, 12, 13 and 14 of shared/JOBS.md: the MPV writer, the print-layout data, the DPOF reader
 * and the file mapping.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace VeltaTro.Tests
{
  public class DataTests
  {
    /// <summary>
    /// Three jobs: a standard job of 3 copies with two images, an index job with no quantity, and a
    /// standard job whose quantity is "many". The test expects 3, 1 and 1 copies, so a missing or
    /// non-numeric quantity counts as one copy.
    /// </summary>
    const string order = "[HDR]\nGEN REV = 01.10\n" +
      "[JOB]\nPRT PID = 001\nPRT TYP = STD\nPRT QTY = 003\n" +
      "<IMG SRC = \"../DCIM/100TEST/IMG_0001.JPG\">\n<IMG SRC = \"../DCIM/100TEST/IMG_0002.JPG\">\n" +
      "[JOB]\nPRT PID = 002\nPRT TYP = IDX\n<IMG SRC = \"../DCIM/100TEST/IMG_0003.JPG\">\n" +
      "[JOB]\nPRT PID = 003\nPRT TYP = STD\nPRT QTY = many\n<IMG SRC = \"../DCIM/100TEST/IMG_0004.JPG\">\n";

    [Fact]
    public void DpofParserReadsJobsCopiesIndexAndImages()
    {
      ArrayList jobs = new DpofParser(order).Parse();
      Assert.Equal(3, jobs.Count);
      DpofItem[] items = (DpofItem[]) jobs.ToArray(typeof(DpofItem));
      // Copies and index flags come back in the order the jobs appear in the order text.
      Assert.Equal(new[] {3, 1, 1}, Array.ConvertAll(items, item => item.Copies));
      Assert.Equal(new[] {false, true, false}, Array.ConvertAll(items, item => item.IndexPrint));
      Assert.Equal(new[] {"../DCIM/100TEST/IMG_0001.JPG", "../DCIM/100TEST/IMG_0002.JPG"},
        new ArrayList(items[0].GetImages()).ToArray(typeof(string)));
      Assert.Equal("../DCIM/100TEST/IMG_0004.JPG", items[2].GetImages()[0]);

      // DpofCounter weighs each image by its job's copies: 3 copies × 2 images, plus 1 for the
      // index image and 1 for the last image, gives 8.
      Assert.Equal(3 * 2 + 1 + 1, DpofParser.DpofCounter(order));

      // An index job at the end is returned like one in the middle.
      DpofItem last = (DpofItem) Assert.Single(new DpofParser("[JOB]\nPRT TYP = IDX\n<IMG SRC = \"a.JPG\">\n").Parse());
      Assert.True(last.IndexPrint);
    }

    [Fact]
    public void PrintCountKeepsItsFirstAnswer()
    {
      PrintRequester printer = new PrintRequester();
      Assert.Equal(8, printer.Count(order));
      // The same PrintRequester is given a one-image order yet still answers 8, the count from the
      // first text it was given.
      Assert.Equal(8, printer.Count("[JOB]\n<IMG SRC = \"a.JPG\">\n"));
    }

    [Fact]
    public void ImageMapMapsCameraFileNamesToPcPaths()
    {
      // Transfer.FileInfo holds three files; keys are camera file names, and the lower-case lookup
      // finds the same path as the upper-case one.
      var map = ImageMapFile.ImageMap(Transfer.FileInfo);
      Assert.Equal(3, map.Count);
      Assert.Equal(Transfer.Photo(1), map["IMG_0002.JPG"]);
      Assert.Equal(Transfer.Photo(1), map["img_0002.jpg"]);
    }

    static XmlDocument Album(string file)
    {
      XmlDocument album = new XmlDocument();
      album.Load(file);
      return album;
    }

    /// <summary>
    /// Binds the prefixes used in the XPath queries below to the album's namespaces; the prefixes
    /// only have to match this manager, not the file.
    /// </summary>
    static XmlNamespaceManager Names(XmlDocument album)
    {
      XmlNamespaceManager names = new XmlNamespaceManager(album.NameTable);
      names.AddNamespace("file", "http://ns.osta.org/manifest/1.0/");
      names.AddNamespace("mpv", "http://ns.osta.org/mpv/1.0/");
      names.AddNamespace("mpvp", "http://ns.osta.org/mpv/presentation/1.0/");
      names.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
      return names;
    }

    [Fact]
    public void MpvAlbumListsSortedFilesAndRememberedOnes()
    {
      // MpvWriter's remembered files are shared by everything in the process, so they are cleared
      // first.
      Transfer.ForgetRememberedFiles();
      string file = Path.Combine(Transfer.Root, "album.pvm");
      // With no files and nothing remembered, CreateXmlFile returns false and writes no file.
      Assert.False(new MpvWriter().CreateXmlFile(file, "Empty", new ArrayList()));
      Assert.False(File.Exists(file));

      // The remembered c.jpg joins the two given files; the list comes out sorted as a, b, c with
      // ids ID0, ID1 and ID2, in the same order in Foreground and AssetList.
      MpvWriter.RememberFile("/pics/c.jpg");
      Assert.True(new MpvWriter().CreateXmlFile(file, "Trip", new ArrayList {"/pics/b.jpg", "/pics/a.jpg"}));
      XmlDocument album = Album(file);
      XmlNamespaceManager names = Names(album);
      Assert.Equal("Trip", album.SelectSingleNode("//dc:title", names).InnerText);
      XmlNodeList refs = album.SelectNodes("file:Manifest/mpvp:Album/mpvp:Foreground/mpv:StillRef/@mpv:idRef", names);
      XmlNodeList stills = album.SelectNodes("file:Manifest/mpv:AssetList/mpv:Still", names);
      Assert.Equal(3, stills.Count);
      string[] expected = {"/pics/a.jpg", "/pics/b.jpg", "/pics/c.jpg"};
      for (int i = 0; i < 3; i++)
      {
        Assert.Equal("ID" + i, refs[i].Value);
        Assert.Equal("ID" + i, stills[i].Attributes["id", "http://ns.osta.org/mpv/1.0/"].Value);
        Assert.Equal(expected[i], stills[i].SelectSingleNode("mpv:LastURL", names).InnerText);
      }
      // Cleared again so c.jpg does not appear in later albums.
      Transfer.ForgetRememberedFiles();
    }

    [Fact]
    public void MpvAlbumWithRenditionsLinksScreenAndThumbnail()
    {
      string file = Path.Combine(Transfer.Root, "renditions.pvm");
      ArrayList files = new ArrayList(), screens = new ArrayList(), thumbnails = new ArrayList();
      for (int i = 0; i < 11; i++)
      {
        files.Add("/pics/" + i + ".jpg");
        screens.Add("/screen/" + i + ".jpg");
        thumbnails.Add("/thumbs/" + i + ".jpg");
      }
      Assert.True(new MpvWriter().CreateXmlFile(file, "Trip", files, screens, thumbnails));
      XmlDocument album = Album(file);
      XmlNamespaceManager names = Names(album);
      Assert.Equal("ID1", album.SelectNodes("//mpvp:Foreground/mpv:StillRef/@mpv:idRef", names)[1].Value);
      ArrayList ids = new ArrayList();
      foreach (XmlNode id in album.SelectNodes("//mpv:Still/@mpv:id", names))
        if (!ids.Contains(id.Value)) ids.Add(id.Value);
      // Each of the 11 photos, 11 screens and 11 thumbnails has its own id, 3 × 11 = 33; repeats
      // are skipped so only distinct ids are counted.
      Assert.Equal(33, ids.Count);
      XmlNode main = album.SelectSingleNode("//mpv:Still[@mpv:id='ID1']", names);
      Assert.Equal("/pics/1.jpg", main.SelectSingleNode("mpv:LastURL", names).InnerText);
      // Follows the main Still's Rendition of the given usage to the Still it refers to, and
      // returns that Still's LastURL.
      Func<string, string> rendition = usage => album.SelectSingleNode("//mpv:Still[@mpv:id='" +
        main.SelectSingleNode("mpv:Rendition[@mpv:renditionUsage='" + usage + "']/mpv:StillRef/@mpv:idRef",
        names).Value + "']/mpv:LastURL", names).InnerText;
      Assert.Equal("/screen/1.jpg", rendition("screen"));
      Assert.Equal("/thumbs/1.jpg", rendition("thumbnail"));
    }

    static Photo NewPhoto(string path, PhotoSizeEnum size, int quantity)
    {
      Photo photo = new Photo();
      photo.Path = path;
      PhotoSize photoSize = new PhotoSize();
      photoSize.StandardSize = size;
      photoSize.Quantity = quantity;
      photo.PhotoSizeList.Add(photoSize);
      return photo;
    }

    /// <summary>
    /// Returns a new but equal object on each call: a.jpg as a 4x6 print twice, and b.jpg as a
    /// custom 3 x 5 inch print once, with a 2 mm white border. The equality tests compare two such
    /// copies.
    /// </summary>
    static BinPackData TwoPhotos()
    {
      BinPackData data = new BinPackData();
      data.WhiteBorder = new OneDimUnits(2, UnitEnum.Millimeters);
      data.PhotoList.Add(NewPhoto("/pics/a.jpg", PhotoSizeEnum.in4x6, 2));
      Photo custom = NewPhoto("/pics/b.jpg", PhotoSizeEnum.Custom, 1);
      custom.PhotoSizeList[0].CustomSize = new TwoDimUnits(3, 5, UnitEnum.Inches);
      data.PhotoList.Add(custom);
      return data;
    }

    [Fact]
    public void BinPackDataRoundTripsAndNamesItsSizes()
    {
      BinPackData data = TwoPhotos();
      StringWriter xml = new StringWriter();
      XmlSerializer serializer = new XmlSerializer(typeof(BinPackData));
      serializer.Serialize(xml, data);
      // The size enum is written by its name.
      Assert.Contains("<StandardSize>in4x6</StandardSize>", xml.ToString());
      BinPackData read = (BinPackData) serializer.Deserialize(new StringReader(xml.ToString()));
      // read and data are different objects, so a passing == shows it compares contents, and equal
      // contents must also give equal hash codes.
      Assert.True(read == data);
      Assert.Equal(data.GetHashCode(), read.GetHashCode());

      string text = data.ToString();
      // The text asserted here ends lines in \r\n and shows the quantity in brackets, then the
      // size; a custom size adds its two sides and unit.
      Assert.Contains("path = /pics/a.jpg\r\n[2] in4x6", text);
      Assert.Contains("path = /pics/b.jpg\r\n[1] Custom 3 x 5 Inches", text);
    }

    [Fact]
    public void BinPackDataEqualityNeedsSameQuantitiesInSameOrder()
    {
      BinPackData changed = TwoPhotos();
      changed.PhotoList[0].PhotoSizeList[0].Quantity = 3;
      // Changing one quantity from 2 to 3 is enough to make the data unequal.
      Assert.True(changed != TwoPhotos());

      BinPackData swapped = TwoPhotos();
      Photo first = swapped.PhotoList[0];
      // Remove takes an index, not a photo.
      swapped.PhotoList.Remove(0);
      swapped.PhotoList.Add(first);
      // The same photos in another order are unequal.
      Assert.False(swapped == TwoPhotos());
    }

    [Fact]
    public void EqualityOperatorsTakeNull()
    {
      // Every == and != overload must take null on either side without throwing: two nulls are
      // equal, and null never equals an instance.
      BinPackData noData = null;
      Photo noPhoto = null;
      PhotoSize noSize = null;
      Assert.True(noData == null);
      Assert.True(TwoPhotos() != noData);
      Assert.True(noPhoto == null);
      Assert.False(new Photo() == noPhoto);
      Assert.True(noSize == null);
      Assert.True(noSize != new PhotoSize());
    }

    [Fact]
    public void StandardizeGivesHundredthsOfAnInchShorterSideFirst()
    {
      // Results are rounded hundredths of an inch: 5 cm is 1.9685 in, giving 197, and 10 mm is
      // 0.3937 in, giving 39.
      Assert.Equal(400, new OneDimUnits(4, UnitEnum.Inches).Standardize());
      Assert.Equal(197, new OneDimUnits(5, UnitEnum.Centimeters).Standardize());
      Assert.Equal(39, new OneDimUnits(10, UnitEnum.Millimeters).Standardize());
      // The shorter side comes first, so 6 x 4 gives (400, 600); 10 x 15 cm gives 393.7 and
      // 590.55, rounded to (394, 591).
      Assert.Equal(new Size(400, 600), new TwoDimUnits(6, 4, UnitEnum.Inches).Standardize());
      Assert.Equal(new Size(400, 600), BinPackData.PhotoSizeSize[(int) PhotoSizeEnum.in4x6].Standardize());
      Assert.Equal(new Size(394, 591), BinPackData.PhotoSizeSize[(int) PhotoSizeEnum.cm10x15].Standardize());
      Assert.Equal(new Size(350, 500), BinPackData.PhotoSizeSize[(int) PhotoSizeEnum.LSize].Standardize());
    }

    [Fact]
    public void CollectionsRejectIndexesOutOfRange()
    {
      BinPackData data = TwoPhotos();
      // PhotoList has 2 entries, so inserts may use positions 0 to 2 and removals indexes 0 to 1.
      // Anything outside throws ArgumentException, and inserting at Count appends.
      Assert.Throws<ArgumentException>(() => data.PhotoList.Insert(3, new Photo()));
      Assert.Throws<ArgumentException>(() => data.PhotoList.Remove(2));
      Assert.Throws<ArgumentException>(() => data.PhotoList[0].PhotoSizeList.Insert(-1, new PhotoSize()));
      Assert.Throws<ArgumentException>(() => data.PhotoList[0].PhotoSizeList.Remove(1));
      data.PhotoList.Insert(2, new Photo());
      Assert.Equal(3, data.PhotoList.Count);
    }
  }
}
