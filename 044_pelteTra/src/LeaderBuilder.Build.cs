/*
 * Builds an MLeader from a recognized leader without adding it to the drawing. It takes the style,
 * the layer picked by the settings, and an MText placed where the source text was, converted from
 * the text's rotated local system to world coordinates. Lines are grouped by which side of them
 * the text lies on, and each group becomes one leader. Each group's end point, leader index and
 * side go to SetShelfLengths, along with the text box's X range, and then SetArrow runs on all
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using pelteTra.Enums;
using pelteTra.Model;

namespace pelteTra
{
    public static partial class LeaderBuilder
    {
        /// <summary>
        /// Построение мультивыноски по распознанной выноске
        /// </summary>
        /// <param name="recognizedLeader">Распознанная выноска</param>
        /// <param name="settings">Настройки</param>
        /// <param name="mLeaderStyleId">Стиль мультивыноски</param>
        /// <returns>Мультивыноска, еще не добавленная в чертеж</returns>
        public static MLeader Build(RecognizedLeader recognizedLeader, UserSettings settings, ObjectId mLeaderStyleId)
        {
            var mLeader = new MLeader();
            mLeader.SetDatabaseDefaults();
            mLeader.MLeaderStyle = mLeaderStyleId;
            SetLayer(mLeader, recognizedLeader, settings);

            var rotation = recognizedLeader.Rotation;
            var box = recognizedLeader.TextBox;
            // The elevation comes from the last vertex of the first line, so the recognized leader
            // needs at least one line with at least one vertex or this throws.
            var z = recognizedLeader.Lines[0].Vertices.Last().Z;

            // The text keeps the place of the source text: its top left corner is the corner of
            // the source frame.
            var mText = new MText();
            mText.SetDatabaseDefaults();
            mText.Contents = recognizedLeader.Contents;
            mText.Rotation = rotation;
            mText.Attachment = AttachmentPoint.TopLeft;
            mLeader.ContentType = ContentType.MTextContent;
            mLeader.MText = mText;
            if (settings.IsSourceTextHeightUsed)
                mLeader.TextHeight = recognizedLeader.TextHeight;
            // Rotates the box's top-left corner from local back to world coordinates: with
            // rotation π/2, local (2, 1) becomes world (-1, 2, z).
            mLeader.TextLocation = ToGlobal(box.MinX, box.MaxY, rotation, z);
            mLeader.TextAttachmentType = recognizedLeader.Attachment;

            // Lines on one side of the text share one leader and its shelf.
            var clusters = new List<(Point3d, int, bool)>();
            // Grouping on a bool gives at most two groups, so the MLeader gets one or two leaders.
            foreach (var side in recognizedLeader.Lines.GroupBy(l => l.IsTextOnRight))
            {
                var leaderIndex = mLeader.AddLeader();
                foreach (var line in side)
                {
                    var lineIndex = mLeader.AddLeaderLine(leaderIndex);
                    foreach (var vertex in line.Vertices)
                        mLeader.AddLastVertex(lineIndex, vertex);
                }

                // Only the first line's end vertex represents the side, so it stands for where
                // that side's shelf starts.
                clusters.Add((side.First().Vertices.Last(), leaderIndex, side.Key));
            }

            SetShelfLengths(mLeader, clusters, rotation, box.MinX, box.MaxX);
            SetArrow(mLeader, recognizedLeader.Lines, settings.IsSourceArrowSizeUsed);

            return mLeader;
        }

        private static void SetLayer(MLeader mLeader, RecognizedLeader recognizedLeader, UserSettings settings)
        {
            // With any other value the layer keeps whatever SetDatabaseDefaults gave it.
            switch (settings.LayerSource)
            {
                case LayerSource.Leader:
                    mLeader.LayerId = recognizedLeader.LineLayerId;
                    break;
                case LayerSource.Text:
                    mLeader.LayerId = recognizedLeader.TextLayerId;
                    break;
                case LayerSource.Specified:
                    mLeader.Layer = settings.LayerName;
                    break;
            }
        }

        /// <summary>
        /// Перевод точки из локальной системы, повернутой на заданный угол, в мировую
        /// </summary>
        private static Point3d ToGlobal(double x, double y, double rotation, double z)
        {
            var cos = Math.Cos(rotation);
            var sin = Math.Sin(rotation);
            // A standard counterclockwise rotation by the given angle; the inverse of converting
            // world points to local.
            return new Point3d((x * cos) - (y * sin), (x * sin) + (y * cos), z);
        }
    }
}
