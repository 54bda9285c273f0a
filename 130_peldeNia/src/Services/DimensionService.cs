/*
 * Converts dimension style settings between three forms: a Teigha DimStyleTableRecord, the
 * DimStyleData model and an XElement. ToData copies a record into the model. ToXml writes the
 * model as attributes and turns arrow and line type ids into names through StandardHelpers.
 * GetDimStyleData reads those attributes back, fills fixed defaults for missing or unparsable
 * ones, and turns names back into ids. CreateRecord and ApplyTo push the model onto a new or an
 * existing record, so export runs record → data → XML and import runs XML → data → record.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

using Teigha.Colors;
using Teigha.DatabaseServices;

using peldeNia.Models;
using peldeNia.Standards;

namespace peldeNia.Services;

/// <summary>
/// Holds no fields. Each method works only from its arguments and from lookups in StandardHelpers
/// and TextServise.
/// </summary>
public static class DimensionService
{
    /// <summary>
    /// Copies each record property one-to-one into a new DimStyleData. Object ids for arrows, line
    /// types and the text style, and the Color objects, are copied as they are and not turned into
    /// names; that happens later in ToXml.
    /// </summary>
    public static DimStyleData ToData(this DimStyleTableRecord dimStyleTableRecord)
    {
        // A null record gives a null result instead of an exception, so callers must check the
        // result before calling ToXml or ApplyTo on it.
        if (dimStyleTableRecord == null)
            return null;
        return new DimStyleData
        {
            Name = dimStyleTableRecord.Name,
            Dimadec = dimStyleTableRecord.Dimadec,
            Dimblk = dimStyleTableRecord.Dimblk,
            Dimblk1 = dimStyleTableRecord.Dimblk1,
            Dimblk2 = dimStyleTableRecord.Dimblk2,
            Dimfxlen = dimStyleTableRecord.Dimfxlen,
            DimfxlenOn = dimStyleTableRecord.DimfxlenOn,
            Dimpost = dimStyleTableRecord.Dimpost,
            Dimapost = dimStyleTableRecord.Dimapost,
            Dimzin = dimStyleTableRecord.Dimzin,
            Dimupt = dimStyleTableRecord.Dimupt,
            Dimtzin = dimStyleTableRecord.Dimtzin,
            Dimtxt = dimStyleTableRecord.Dimtxt,
            Dimdsep = dimStyleTableRecord.Dimdsep,
            Dimclrt = dimStyleTableRecord.Dimclrt,
            Dimtfillclr = dimStyleTableRecord.Dimtfillclr,
            Dimclre = dimStyleTableRecord.Dimclre,
            Dimclrd = dimStyleTableRecord.Dimclrd,
            Dimazin = dimStyleTableRecord.Dimazin,
            Dimarcsym = dimStyleTableRecord.Dimarcsym,
            Dimtvp = dimStyleTableRecord.Dimtvp,
            Dimtsz = dimStyleTableRecord.Dimtsz,
            Dimtp = dimStyleTableRecord.Dimtp,
            Dimtolj = dimStyleTableRecord.Dimtolj,
            Dimtol = dimStyleTableRecord.Dimtol,
            Dimtoh = dimStyleTableRecord.Dimtoh,
            Dimtofl = dimStyleTableRecord.Dimtofl,
            Dimtmove = dimStyleTableRecord.Dimtmove,
            Dimtm = dimStyleTableRecord.Dimtm,
            Dimtix = dimStyleTableRecord.Dimtix,
            Dimtih = dimStyleTableRecord.Dimtih,
            Dimtfill = dimStyleTableRecord.Dimtfill,
            Dimdli = dimStyleTableRecord.Dimdli,
            Dimaunit = dimStyleTableRecord.Dimaunit,
            Dimaltz = dimStyleTableRecord.Dimaltz,
            Dimfrac = dimStyleTableRecord.Dimfrac,
            Dimtdec = dimStyleTableRecord.Dimtdec,
            Dimtad = dimStyleTableRecord.Dimtad,
            Dimsoxd = dimStyleTableRecord.Dimsoxd,
            Dimse1 = dimStyleTableRecord.Dimse1,
            Dimse2 = dimStyleTableRecord.Dimse2,
            Dimsd1 = dimStyleTableRecord.Dimsd1,
            Dimsd2 = dimStyleTableRecord.Dimsd2,
            Dimscale = dimStyleTableRecord.Dimscale,
            Dimsah = dimStyleTableRecord.Dimsah,
            Dimrnd = dimStyleTableRecord.Dimrnd,
            Dimlwe = dimStyleTableRecord.Dimlwe,
            Dimlwd = dimStyleTableRecord.Dimlwd,
            Dimdle = dimStyleTableRecord.Dimdle,
            Dimatfit = dimStyleTableRecord.Dimatfit,
            Dimaltu = dimStyleTableRecord.Dimaltu,
            Dimlunit = dimStyleTableRecord.Dimlunit,
            Dimltype = dimStyleTableRecord.Dimltype,
            Dimltex1 = dimStyleTableRecord.Dimltex1,
            Dimltex2 = dimStyleTableRecord.Dimltex2,
            Dimlim = dimStyleTableRecord.Dimlim,
            Dimlfac = dimStyleTableRecord.Dimlfac,
            Dimldrblk = dimStyleTableRecord.Dimldrblk,
            Dimjust = dimStyleTableRecord.Dimjust,
            Dimjogang = dimStyleTableRecord.Dimjogang,
            Dimgap = dimStyleTableRecord.Dimgap,
            Dimtfac = dimStyleTableRecord.Dimtfac,
            Dimexo = dimStyleTableRecord.Dimexo,
            Dimexe = dimStyleTableRecord.Dimexe,
            Dimdec = dimStyleTableRecord.Dimdec,
            Dimcen = dimStyleTableRecord.Dimcen,
            Dimasz = dimStyleTableRecord.Dimasz,
            Dimalttz = dimStyleTableRecord.Dimalttz,
            Dimalttd = dimStyleTableRecord.Dimalttd,
            Dimaltrnd = dimStyleTableRecord.Dimaltrnd,
            Dimaltf = dimStyleTableRecord.Dimaltf,
            Dimaltd = dimStyleTableRecord.Dimaltd,
            Dimalt = dimStyleTableRecord.Dimalt,
            Annotative = dimStyleTableRecord.Annotative,
            HasSaveVersionOverride = dimStyleTableRecord.HasSaveVersionOverride,
            Dimtxsty = dimStyleTableRecord.Dimtxsty
        };
    }

    /// <summary>
    /// Builds one DimStyleTableRecord element with an attribute per setting, optionally nesting a
    /// text style element. SetAttributeValue turns doubles and bools into text with XmlConvert,
    /// which is culture-independent, and enums into their member names. GetDimStyleData parses
    /// these formats back. A null value, such as a null Dimpost, removes the attribute instead of
    /// writing an empty one.
    /// </summary>
    public static XElement ToXml(this DimStyleData dimStyleData, TextStyleData? textStyleData)
    {
        // The element name is fixed, and nothing in GetDimStyleData checks it, so readers can find
        // these elements by this name.
        var e = new XElement("DimStyleTableRecord");
        e.SetAttributeValue("Name", dimStyleData.Name);
        e.SetAttributeValue("Dimadec", dimStyleData.Dimadec);
        // Arrow blocks are written as names instead of object ids, because ids belong to one
        // drawing. GetDimStyleData resolves the names again with GetArrowObjectId.
        e.SetAttributeValue("Dimblk", StandardHelpers.GetArrowBlockName(dimStyleData.Dimblk));
        e.SetAttributeValue("Dimblk1", StandardHelpers.GetArrowBlockName(dimStyleData.Dimblk1));
        e.SetAttributeValue("Dimblk2", StandardHelpers.GetArrowBlockName(dimStyleData.Dimblk2));
        e.SetAttributeValue("Dimfxlen", dimStyleData.Dimfxlen);
        e.SetAttributeValue("DimfxlenOn", dimStyleData.DimfxlenOn);
        e.SetAttributeValue("Dimpost", dimStyleData.Dimpost);
        e.SetAttributeValue("Dimapost", dimStyleData.Dimapost);
        e.SetAttributeValue("Dimzin", dimStyleData.Dimzin);
        e.SetAttributeValue("Dimupt", dimStyleData.Dimupt);
        e.SetAttributeValue("Dimtzin", dimStyleData.Dimtzin);
        e.SetAttributeValue("Dimtxt", dimStyleData.Dimtxt);
        // The decimal separator char is written as its single character. char.TryParse on reading
        // only accepts a string of exactly one character.
        e.SetAttributeValue("Dimdsep", dimStyleData.Dimdsep);
        // Only the ACI ColorIndex of each color is written. GetDimStyleData rebuilds each color
        // with ColorMethod.ByAci from that index, so only the index survives the round trip.
        e.SetAttributeValue("Dimclrt", dimStyleData.Dimclrt.ColorIndex);
        e.SetAttributeValue("Dimtfillclr", dimStyleData.Dimtfillclr.ColorIndex);
        e.SetAttributeValue("Dimclre", dimStyleData.Dimclre.ColorIndex);
        e.SetAttributeValue("Dimclrd", dimStyleData.Dimclrd.ColorIndex);
        e.SetAttributeValue("Dimazin", dimStyleData.Dimazin);
        e.SetAttributeValue("Dimarcsym", dimStyleData.Dimarcsym);
        e.SetAttributeValue("Dimtvp", dimStyleData.Dimtvp);
        e.SetAttributeValue("Dimtsz", dimStyleData.Dimtsz);
        e.SetAttributeValue("Dimtp", dimStyleData.Dimtp);
        e.SetAttributeValue("Dimtolj", dimStyleData.Dimtolj);
        e.SetAttributeValue("Dimtol", dimStyleData.Dimtol);
        e.SetAttributeValue("Dimtoh", dimStyleData.Dimtoh);
        e.SetAttributeValue("Dimtofl", dimStyleData.Dimtofl);
        e.SetAttributeValue("Dimtmove", dimStyleData.Dimtmove);
        e.SetAttributeValue("Dimtm", dimStyleData.Dimtm);
        e.SetAttributeValue("Dimtix", dimStyleData.Dimtix);
        e.SetAttributeValue("Dimtih", dimStyleData.Dimtih);
        e.SetAttributeValue("Dimtfill", dimStyleData.Dimtfill);
        e.SetAttributeValue("Dimdli", dimStyleData.Dimdli);
        e.SetAttributeValue("Dimaunit", dimStyleData.Dimaunit);
        e.SetAttributeValue("Dimaltz", dimStyleData.Dimaltz);
        e.SetAttributeValue("Dimfrac", dimStyleData.Dimfrac);
        e.SetAttributeValue("Dimtdec", dimStyleData.Dimtdec);
        e.SetAttributeValue("Dimtad", dimStyleData.Dimtad);
        e.SetAttributeValue("Dimsoxd", dimStyleData.Dimsoxd);
        e.SetAttributeValue("Dimse1", dimStyleData.Dimse1);
        e.SetAttributeValue("Dimse2", dimStyleData.Dimse2);
        e.SetAttributeValue("Dimsd1", dimStyleData.Dimsd1);
        e.SetAttributeValue("Dimsd2", dimStyleData.Dimsd2);
        e.SetAttributeValue("Dimscale", dimStyleData.Dimscale);
        e.SetAttributeValue("Dimsah", dimStyleData.Dimsah);
        e.SetAttributeValue("Dimrnd", dimStyleData.Dimrnd);
        e.SetAttributeValue("Dimlwe", dimStyleData.Dimlwe);
        e.SetAttributeValue("Dimlwd", dimStyleData.Dimlwd);
        e.SetAttributeValue("Dimdle", dimStyleData.Dimdle);
        e.SetAttributeValue("Dimatfit", dimStyleData.Dimatfit);
        e.SetAttributeValue("Dimaltu", dimStyleData.Dimaltu);
        e.SetAttributeValue("Dimlunit", dimStyleData.Dimlunit);
        // Line types are written by name through GetLineTypeName and read back with
        // GetLineTypeObjectId, for the same reason as the arrow blocks.
        e.SetAttributeValue("Dimltype", StandardHelpers.GetLineTypeName(dimStyleData.Dimltype));
        e.SetAttributeValue("Dimltex1", StandardHelpers.GetLineTypeName(dimStyleData.Dimltex1));
        e.SetAttributeValue("Dimltex2", StandardHelpers.GetLineTypeName(dimStyleData.Dimltex2));
        e.SetAttributeValue("Dimlim", dimStyleData.Dimlim);
        e.SetAttributeValue("Dimlfac", dimStyleData.Dimlfac);
        // The leader arrow is written separately from Dimblk/Dimblk1/Dimblk2, and GetDimStyleData
        // also reads it back independently of Dimsah.
        e.SetAttributeValue("Dimldrblk", StandardHelpers.GetArrowBlockName(dimStyleData.Dimldrblk));
        e.SetAttributeValue("Dimjust", dimStyleData.Dimjust);
        e.SetAttributeValue("Dimjogang", dimStyleData.Dimjogang);
        e.SetAttributeValue("Dimgap", dimStyleData.Dimgap);
        e.SetAttributeValue("Dimtfac", dimStyleData.Dimtfac);
        e.SetAttributeValue("Dimexo", dimStyleData.Dimexo);
        e.SetAttributeValue("Dimexe", dimStyleData.Dimexe);
        e.SetAttributeValue("Dimdec", dimStyleData.Dimdec);
        e.SetAttributeValue("Dimcen", dimStyleData.Dimcen);
        e.SetAttributeValue("Dimasz", dimStyleData.Dimasz);
        e.SetAttributeValue("Dimalttz", dimStyleData.Dimalttz);
        e.SetAttributeValue("Dimalttd", dimStyleData.Dimalttd);
        e.SetAttributeValue("Dimaltrnd", dimStyleData.Dimaltrnd);
        e.SetAttributeValue("Dimaltf", dimStyleData.Dimaltf);
        e.SetAttributeValue("Dimaltd", dimStyleData.Dimaltd);
        e.SetAttributeValue("Dimalt", dimStyleData.Dimalt);
        // Annotative is written as its enum member name, which Enum.TryParse accepts on reading.
        // LineWeight values for Dimlwe and Dimlwd go the same way.
        e.SetAttributeValue("Annotative", dimStyleData.Annotative);
        e.SetAttributeValue("HasSaveVersionOverride", dimStyleData.HasSaveVersionOverride);
        // The text style becomes a nested child element, not an attribute. A textStyleData passed
        // by the caller takes precedence over the record's own Dimtxsty id.
        if (textStyleData == null)
        {
            // With no explicit text style and a null Dimtxsty, no child element is added.
            // Otherwise the id is looked up through StandardHelpers before being serialized.
            if (dimStyleData.Dimtxsty != ObjectId.Null)
                e.Add(TextServise.ToXml(StandardHelpers.GetTextStyleByObjectId(dimStyleData.Dimtxsty)));
        }
        else
        {
            // The supplied text style is nested whatever Dimtxsty holds, so the XML may name a
            // different text style than the data's id.
            e.Add(TextServise.ToXml(textStyleData));
        }

        return e;
    }

    /// <summary>
    /// Rebuilds a DimStyleData from an element written by ToXml. Each attribute is parsed on its
    /// own, so one missing or malformed value only resets that setting to its default. For example,
    /// a Dimtxt of "abc" gives 2.5 while the other values still load. The nested text style element
    /// is not read here, so Dimtxsty keeps whatever a new DimStyleData holds.
    /// </summary>
    public static DimStyleData GetDimStyleData(this XElement element)
    {
        var dimStyleData = new DimStyleData();

        // A missing Name becomes the literal "Error No Name", so the result always has a non-null
        // name even when the attribute is absent.
        dimStyleData.Name = element.Attribute("Name")?.Value ?? "Error No Name";
        // Dimpost and Dimapost stay null when absent, which matches ToXml dropping the attribute
        // for a null value.
        dimStyleData.Dimpost = element.Attribute("Dimpost")?.Value;
        dimStyleData.Dimapost = element.Attribute("Dimapost")?.Value;
        // Parsing succeeds only for exactly one character. "." gives '.', while a missing
        // attribute, "" or ".." all fall back to ','.
        dimStyleData.Dimdsep = char.TryParse(element.Attribute("Dimdsep")?.Value, out var dimdsep) ? dimdsep : ',';

        // Integers are parsed without an explicit culture. Plain digits such as "3" parse either
        // way, and any other text falls back to the value after the colon; for example, a missing
        // Dimdec gives 2 and a missing Dimzin gives 8.
        dimStyleData.Dimdec = int.TryParse(element.Attribute("Dimdec")?.Value, out var dimdec) ? dimdec : 2;
        dimStyleData.Dimzin = int.TryParse(element.Attribute("Dimzin")?.Value, out var dimzin) ? dimzin : 8;
        dimStyleData.Dimtzin = int.TryParse(element.Attribute("Dimtzin")?.Value, out var dimtzin) ? dimtzin : 8;
        dimStyleData.Dimazin = int.TryParse(element.Attribute("Dimazin")?.Value, out var dimazin) ? dimazin : 0;
        dimStyleData.Dimarcsym = int.TryParse(element.Attribute("Dimarcsym")?.Value, out var dimarcsym) ? dimarcsym : 0;
        dimStyleData.Dimtolj = int.TryParse(element.Attribute("Dimtolj")?.Value, out var dimtolj) ? dimtolj : 0;
        dimStyleData.Dimtmove = int.TryParse(element.Attribute("Dimtmove")?.Value, out var dimtmove) ? dimtmove : 0;
        dimStyleData.Dimtfill = int.TryParse(element.Attribute("Dimtfill")?.Value, out var dimtfill) ? dimtfill : 0;
        dimStyleData.Dimaunit = int.TryParse(element.Attribute("Dimaunit")?.Value, out var dimaunit) ? dimaunit : 0;
        dimStyleData.Dimaltz = int.TryParse(element.Attribute("Dimaltz")?.Value, out var dimaltz) ? dimaltz : 0;
        dimStyleData.Dimfrac = int.TryParse(element.Attribute("Dimfrac")?.Value, out var dimfrac) ? dimfrac : 0;
        dimStyleData.Dimtdec = int.TryParse(element.Attribute("Dimtdec")?.Value, out var dimtdec) ? dimtdec : 2;
        dimStyleData.Dimtad = int.TryParse(element.Attribute("Dimtad")?.Value, out var dimtad) ? dimtad : 1;
        dimStyleData.Dimatfit = int.TryParse(element.Attribute("Dimatfit")?.Value, out var dimatfit) ? dimatfit : 3;
        dimStyleData.Dimaltu = int.TryParse(element.Attribute("Dimaltu")?.Value, out var dimaltu) ? dimaltu : 2;
        dimStyleData.Dimlunit = int.TryParse(element.Attribute("Dimlunit")?.Value, out var dimlunit) ? dimlunit : 2;
        dimStyleData.Dimjust = int.TryParse(element.Attribute("Dimjust")?.Value, out var dimjust) ? dimjust : 0;
        dimStyleData.Dimadec = int.TryParse(element.Attribute("Dimadec")?.Value, out var dimadec) ? dimadec : 0;
        dimStyleData.Dimalttz = int.TryParse(element.Attribute("Dimalttz")?.Value, out var dimalttz) ? dimalttz : 0;
        dimStyleData.Dimalttd = int.TryParse(element.Attribute("Dimalttd")?.Value, out var dimalttd) ? dimalttd : 3;
        dimStyleData.Dimaltd = int.TryParse(element.Attribute("Dimaltd")?.Value, out var dimaltd) ? dimaltd : 3;

        // Doubles use InvariantCulture with NumberStyles.Float, so the result does not depend on
        // the machine locale. "0.625" reads as 0.625, while "0,625" fails because Float does not
        // allow a comma, and the default is used instead.
        dimStyleData.Dimfxlen = double.TryParse(element.Attribute("Dimfxlen")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimfxlen) ? dimfxlen : 1;
        dimStyleData.Dimtxt = double.TryParse(element.Attribute("Dimtxt")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtxt) ? dimtxt : 2.5;
        dimStyleData.Dimtvp = double.TryParse(element.Attribute("Dimtvp")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtvp) ? dimtvp : 0;
        dimStyleData.Dimtsz = double.TryParse(element.Attribute("Dimtsz")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtsz) ? dimtsz : 0;
        dimStyleData.Dimtp = double.TryParse(element.Attribute("Dimtp")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtp) ? dimtp : 0;
        dimStyleData.Dimtm = double.TryParse(element.Attribute("Dimtm")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtm) ? dimtm : 0;
        // Where no usable value is found, each double takes the fixed default written after its
        // colon. For example, Dimdli becomes 3.75 and Dimgap becomes 0.625.
        dimStyleData.Dimdli = double.TryParse(element.Attribute("Dimdli")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimdli) ? dimdli : 3.75;
        // A missing Dimscale falls back to 0, not 1, unlike Dimlfac two lines below.
        dimStyleData.Dimscale = double.TryParse(element.Attribute("Dimscale")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimscale) ? dimscale : 0;
        dimStyleData.Dimdle = double.TryParse(element.Attribute("Dimdle")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimdle) ? dimdle : 0;
        dimStyleData.Dimrnd = double.TryParse(element.Attribute("Dimrnd")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimrnd) ? dimrnd : 0;
        dimStyleData.Dimlfac = double.TryParse(element.Attribute("Dimlfac")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimlfac) ? dimlfac : 1;
        dimStyleData.Dimgap = double.TryParse(element.Attribute("Dimgap")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimgap) ? dimgap : 0.625;
        // The default here is Math.PI / 4, about 0.7854, rather than a whole number.
        dimStyleData.Dimjogang = double.TryParse(element.Attribute("Dimjogang")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimjogang) ? dimjogang : Math.PI / 4;
        dimStyleData.Dimexo = double.TryParse(element.Attribute("Dimexo")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimexo) ? dimexo : 0.625;
        dimStyleData.Dimexe = double.TryParse(element.Attribute("Dimexe")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimexe) ? dimexe : 1.25;
        dimStyleData.Dimtfac = double.TryParse(element.Attribute("Dimtfac")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimtfac) ? dimtfac : 0;
        dimStyleData.Dimcen = double.TryParse(element.Attribute("Dimcen")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimcen) ? dimcen : 2.5;
        dimStyleData.Dimasz = double.TryParse(element.Attribute("Dimasz")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimasz) ? dimasz : 2.5;
        dimStyleData.Dimaltrnd = double.TryParse(element.Attribute("Dimaltrnd")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimaltrnd) ? dimaltrnd : 0;
        dimStyleData.Dimaltf = double.TryParse(element.Attribute("Dimaltf")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dimaltf) ? dimaltf : 0.03937007874016;

        // A bool is true only when the attribute parses and is true. Parsing accepts "true" or
        // "false" in any letter case, so a missing value or text like "yes" gives false. The out
        // variable bool1 is reused by the following lines.
        dimStyleData.DimfxlenOn = bool.TryParse(element.Attribute("DimfxlenOn")?.Value, out var bool1) && bool1;
        dimStyleData.Dimupt = bool.TryParse(element.Attribute("Dimupt")?.Value, out bool1) && bool1;
        dimStyleData.Dimtol = bool.TryParse(element.Attribute("Dimtol")?.Value, out bool1) && bool1;
        dimStyleData.Dimtoh = bool.TryParse(element.Attribute("Dimtoh")?.Value, out bool1) && bool1;
        // The logic is inverted here so the default is true. A missing attribute or "yes" gives
        // true, "false" gives false, and "True" gives true.
        dimStyleData.Dimtofl = !bool.TryParse(element.Attribute("Dimtofl")?.Value, out bool1) || bool1;
        dimStyleData.Dimtix = bool.TryParse(element.Attribute("Dimtix")?.Value, out bool1) && bool1;
        dimStyleData.Dimtih = bool.TryParse(element.Attribute("Dimtih")?.Value, out bool1) && bool1;
        dimStyleData.Dimsoxd = bool.TryParse(element.Attribute("Dimsoxd")?.Value, out bool1) && bool1;
        dimStyleData.Dimse1 = bool.TryParse(element.Attribute("Dimse1")?.Value, out bool1) && bool1;
        dimStyleData.Dimse2 = bool.TryParse(element.Attribute("Dimse2")?.Value, out bool1) && bool1;
        dimStyleData.Dimsd1 = bool.TryParse(element.Attribute("Dimsd1")?.Value, out bool1) && bool1;
        dimStyleData.Dimsd2 = bool.TryParse(element.Attribute("Dimsd2")?.Value, out bool1) && bool1;
        dimStyleData.Dimlim = bool.TryParse(element.Attribute("Dimlim")?.Value, out bool1) && bool1;
        dimStyleData.Dimalt = bool.TryParse(element.Attribute("Dimalt")?.Value, out bool1) && bool1;
        dimStyleData.HasSaveVersionOverride = bool.TryParse(element.Attribute("HasSaveVersionOverride")?.Value, out bool1) && bool1;

        // Enum.TryParse is case-sensitive here and also accepts numeric text. Anything else gives
        // the enum's zero value through default(AnnotativeStates).
        dimStyleData.Annotative = Enum.TryParse(element.Attribute("Annotative")?.Value, out AnnotativeStates annotativeStates)
            ? annotativeStates
            : default(AnnotativeStates);

        // Both line weights fall back to LineWeight.ByBlock. The out variable lineWeight is reused
        // for Dimlwd.
        dimStyleData.Dimlwe = Enum.TryParse(element.Attribute("Dimlwe")?.Value, out LineWeight lineWeight) ? lineWeight : LineWeight.ByBlock;
        dimStyleData.Dimlwd = Enum.TryParse(element.Attribute("Dimlwd")?.Value, out lineWeight) ? lineWeight : LineWeight.ByBlock;

        // The written "Dimsah" decides between the shared and the per-end arrows; an element
        // without a usable "Dimsah" takes the shared arrow when "Dimblk" is non-empty. With the
        // shared arrow its name is resolved three times so Dimblk, Dimblk1 and Dimblk2 all hold
        // the same arrow, Dimsah is off and any Dimblk1/Dimblk2 attributes are ignored.
        var dimblk = element.Attribute("Dimblk")?.Value;
        // Traced through the condition: Dimsah="false" takes the shared branch, and Dimsah="true"
        // takes the else branch even when Dimblk is set. With no Dimsah, a Dimblk of "X" takes the
        // shared branch, and an absent or empty Dimblk takes the else branch, which leaves Dimsah
        // true.
        if (bool.TryParse(element.Attribute("Dimsah")?.Value, out var dimsah) ? !dimsah : !string.IsNullOrEmpty(dimblk))
        {
            dimStyleData.Dimsah = false;
            // All three lookups pass the same name and the same "Dimblk" label, so the three arrow
            // ids come from identical calls.
            dimStyleData.Dimblk = StandardHelpers.GetArrowObjectId(dimblk, "Dimblk");
            dimStyleData.Dimblk1 = StandardHelpers.GetArrowObjectId(dimblk, "Dimblk");
            dimStyleData.Dimblk2 = StandardHelpers.GetArrowObjectId(dimblk, "Dimblk");
        }
        else
        {
            // With separate arrows, Dimsah is on and each end is read separately. Dimblk stays at
            // whatever the new DimStyleData holds.
            dimStyleData.Dimsah = true;
            // Each end passes its own attribute value and label. An absent Dimblk1 or Dimblk2
            // passes null, and the helper decides what id that gives.
            dimStyleData.Dimblk1 = StandardHelpers.GetArrowObjectId(element.Attribute("Dimblk1")?.Value, "Dimblk1");
            dimStyleData.Dimblk2 = StandardHelpers.GetArrowObjectId(element.Attribute("Dimblk2")?.Value, "Dimblk2");
        }

        // The leader arrow is read whichever branch ran above.
        dimStyleData.Dimldrblk = StandardHelpers.GetArrowObjectId(element.Attribute("Dimldrblk")?.Value, "Dimldrblk");

        // Each line type name is resolved to an object id through StandardHelpers. A missing
        // attribute passes null to the helper.
        dimStyleData.Dimltype = StandardHelpers.GetLineTypeObjectId(element.Attribute("Dimltype")?.Value);
        dimStyleData.Dimltex1 = StandardHelpers.GetLineTypeObjectId(element.Attribute("Dimltex1")?.Value);
        dimStyleData.Dimltex2 = StandardHelpers.GetLineTypeObjectId(element.Attribute("Dimltex2")?.Value);

        // Each color is rebuilt as an ACI color from a short index. short.Parse("0") is simply 0,
        // so a missing or non-numeric value gives index 0. Text beyond the short range, such as
        // "40000", also fails the parse and gives 0.
        dimStyleData.Dimclre = Color.FromColorIndex(
            ColorMethod.ByAci,
            short.TryParse(element.Attribute("Dimclre")?.Value, out var dimclre) ? dimclre : short.Parse("0"));
        dimStyleData.Dimclrt = Color.FromColorIndex(
            ColorMethod.ByAci,
            short.TryParse(element.Attribute("Dimclrt")?.Value, out var dimclrt) ? dimclrt : short.Parse("0"));
        dimStyleData.Dimtfillclr = Color.FromColorIndex(
            ColorMethod.ByAci,
            short.TryParse(element.Attribute("Dimtfillclr")?.Value, out var dimtfillclr) ? dimtfillclr : short.Parse("0"));
        dimStyleData.Dimclrd = Color.FromColorIndex(
            ColorMethod.ByAci,
            short.TryParse(element.Attribute("Dimclrd")?.Value, out var dimclrd) ? dimclrd : short.Parse("0"));

        // Every property set above comes from the element or a fixed default. Dimtxsty and, in the
        // separate-arrow case, Dimblk are not assigned here.
        return dimStyleData;
    }

    /// <summary>
    /// Creates a record named from the data and copies the remaining settings with ApplyTo. The
    /// record is returned unattached; nothing here adds it to a DimStyleTable or a transaction.
    /// </summary>
    public static DimStyleTableRecord CreateRecord(this DimStyleData dimStyleData)
    {
        // The name is set here because ApplyTo never touches Name. That lets ApplyTo update an
        // existing record without renaming it.
        var dsTr = new DimStyleTableRecord { Name = dimStyleData.Name };
        dimStyleData.ApplyTo(dsTr);
        return dsTr;
    }

    /// <summary>
    /// Overwrites every setting on the destination record with the data's values, except Name.
    /// Object ids for arrows, line types and the text style are assigned as they are, so they point
    /// at whatever objects the DimStyleData holds, such as those StandardHelpers resolved in
    /// GetDimStyleData.
    /// </summary>
    public static void ApplyTo(this DimStyleData dimStyleData, DimStyleTableRecord destinationRecord)
    {
        destinationRecord.Dimadec = dimStyleData.Dimadec;
        destinationRecord.Dimblk = dimStyleData.Dimblk;
        destinationRecord.Dimblk1 = dimStyleData.Dimblk1;
        destinationRecord.Dimblk2 = dimStyleData.Dimblk2;
        destinationRecord.Dimfxlen = dimStyleData.Dimfxlen;
        destinationRecord.DimfxlenOn = dimStyleData.DimfxlenOn;
        destinationRecord.Dimpost = dimStyleData.Dimpost;
        destinationRecord.Dimapost = dimStyleData.Dimapost;
        destinationRecord.Dimzin = dimStyleData.Dimzin;
        destinationRecord.Dimupt = dimStyleData.Dimupt;
        destinationRecord.Dimtzin = dimStyleData.Dimtzin;
        destinationRecord.Dimtxt = dimStyleData.Dimtxt;
        destinationRecord.Dimdsep = dimStyleData.Dimdsep;
        // Whole Color objects are assigned here. After an XML round trip these are the ACI colors
        // that GetDimStyleData built from the stored index.
        destinationRecord.Dimclrt = dimStyleData.Dimclrt;
        destinationRecord.Dimtfillclr = dimStyleData.Dimtfillclr;
        destinationRecord.Dimclre = dimStyleData.Dimclre;
        destinationRecord.Dimclrd = dimStyleData.Dimclrd;
        destinationRecord.Dimazin = dimStyleData.Dimazin;
        destinationRecord.Dimarcsym = dimStyleData.Dimarcsym;
        destinationRecord.Dimtvp = dimStyleData.Dimtvp;
        destinationRecord.Dimtsz = dimStyleData.Dimtsz;
        destinationRecord.Dimtp = dimStyleData.Dimtp;
        destinationRecord.Dimtolj = dimStyleData.Dimtolj;
        destinationRecord.Dimtol = dimStyleData.Dimtol;
        destinationRecord.Dimtoh = dimStyleData.Dimtoh;
        destinationRecord.Dimtofl = dimStyleData.Dimtofl;
        destinationRecord.Dimtmove = dimStyleData.Dimtmove;
        destinationRecord.Dimtm = dimStyleData.Dimtm;
        destinationRecord.Dimtix = dimStyleData.Dimtix;
        destinationRecord.Dimtih = dimStyleData.Dimtih;
        destinationRecord.Dimtfill = dimStyleData.Dimtfill;
        destinationRecord.Dimdli = dimStyleData.Dimdli;
        destinationRecord.Dimaunit = dimStyleData.Dimaunit;
        destinationRecord.Dimaltz = dimStyleData.Dimaltz;
        destinationRecord.Dimfrac = dimStyleData.Dimfrac;
        destinationRecord.Dimtdec = dimStyleData.Dimtdec;
        destinationRecord.Dimtad = dimStyleData.Dimtad;
        destinationRecord.Dimsoxd = dimStyleData.Dimsoxd;
        destinationRecord.Dimse1 = dimStyleData.Dimse1;
        destinationRecord.Dimse2 = dimStyleData.Dimse2;
        destinationRecord.Dimsd1 = dimStyleData.Dimsd1;
        destinationRecord.Dimsd2 = dimStyleData.Dimsd2;
        destinationRecord.Dimscale = dimStyleData.Dimscale;
        // The Dimsah value chosen in GetDimStyleData reaches the record here, together with the
        // arrow ids assigned a few lines above.
        destinationRecord.Dimsah = dimStyleData.Dimsah;
        destinationRecord.Dimrnd = dimStyleData.Dimrnd;
        destinationRecord.Dimlwe = dimStyleData.Dimlwe;
        destinationRecord.Dimlwd = dimStyleData.Dimlwd;
        destinationRecord.Dimdle = dimStyleData.Dimdle;
        destinationRecord.Dimatfit = dimStyleData.Dimatfit;
        destinationRecord.Dimaltu = dimStyleData.Dimaltu;
        destinationRecord.Dimlunit = dimStyleData.Dimlunit;
        destinationRecord.Dimltype = dimStyleData.Dimltype;
        destinationRecord.Dimltex1 = dimStyleData.Dimltex1;
        destinationRecord.Dimltex2 = dimStyleData.Dimltex2;
        destinationRecord.Dimlim = dimStyleData.Dimlim;
        destinationRecord.Dimlfac = dimStyleData.Dimlfac;
        destinationRecord.Dimldrblk = dimStyleData.Dimldrblk;
        destinationRecord.Dimjust = dimStyleData.Dimjust;
        destinationRecord.Dimjogang = dimStyleData.Dimjogang;
        destinationRecord.Dimgap = dimStyleData.Dimgap;
        destinationRecord.Dimtfac = dimStyleData.Dimtfac;
        destinationRecord.Dimexo = dimStyleData.Dimexo;
        destinationRecord.Dimexe = dimStyleData.Dimexe;
        destinationRecord.Dimdec = dimStyleData.Dimdec;
        destinationRecord.Dimcen = dimStyleData.Dimcen;
        destinationRecord.Dimasz = dimStyleData.Dimasz;
        destinationRecord.Dimalttz = dimStyleData.Dimalttz;
        destinationRecord.Dimalttd = dimStyleData.Dimalttd;
        destinationRecord.Dimaltrnd = dimStyleData.Dimaltrnd;
        destinationRecord.Dimaltf = dimStyleData.Dimaltf;
        destinationRecord.Dimaltd = dimStyleData.Dimaltd;
        destinationRecord.Dimalt = dimStyleData.Dimalt;
        destinationRecord.Annotative = dimStyleData.Annotative;
        destinationRecord.HasSaveVersionOverride = dimStyleData.HasSaveVersionOverride;
        // After GetDimStyleData, Dimtxsty still holds the value of a new DimStyleData, because
        // that method does not read the nested text style element.
        destinationRecord.Dimtxsty = dimStyleData.Dimtxsty;
    }
}
