/*
 * Drives one run of the command. It picks the active document and the source objects, opens the
 * modal window, and clears any preview once the window closes. The window pushes each text change
 * into Distances, which parses it and refreshes the transient preview. ApplyOffsets writes the
 * same parsed distances into the drawing under a document lock. The document and the object list
 * are set in Execute, so the Distances setter and ApplyOffsets rely on Execute having reached the
 * window.
 */
namespace solnoriaMultiOffset;

using System;
using System.Collections.Generic;
using Data;
using HostMgd.ApplicationServices;
using Managers;
using Parsing;
using Services;
using Teigha.DatabaseServices;
using UI;
using Utils;

/// <summary>
/// Контроллер множественного смещения объектов
/// </summary>
public class MultiOffsetController
{
    private readonly OffsetService _offsetService;
    private readonly TransientPreviewManager _transientPreviewManager;
    private readonly OffsetDistanceParser _offsetDistanceParser;

    private OffsetDistances? _distances;
    /// <summary>
    /// Assigned in Execute before the window opens; null! suppresses the nullable warning until
    /// then.
    /// </summary>
    private List<ObjectId> _offsetObjects = null!;
    private Document? _document;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="MultiOffsetController"/>.
    /// </summary>
    public MultiOffsetController()
    {
        _offsetService = new OffsetService();
        _transientPreviewManager = new TransientPreviewManager();
        _offsetDistanceParser = new OffsetDistanceParser();
    }

    /// <summary>
    /// Задает строку расстояний смещения, разбирает ее и обновляет предпросмотр.
    /// </summary>
    public string Distances
    {
        set
        {
            _distances = _offsetDistanceParser.Parse(value);
            UpdatePreview();
        }
    }

    /// <summary>
    /// Выполняет команду
    /// </summary>
    public void Execute()
    {
        _document = Application.DocumentManager.MdiActiveDocument;
        if (_document == null)
            return;

        _offsetObjects = SelectionUtils.GetSourceEntities(_document);

        if (_offsetObjects.Count == 0)
            return;

        var dialog = new MultiOffsetWindow(this);
        Application.ShowModalWindow(dialog);

        // Runs after ShowModalWindow returns, whether the window was applied or just closed, so no
        // transient graphics outlive the command.
        _transientPreviewManager.ClearPreview();
    }

    /// <summary>
    /// Применяет расстояния смещения, блокируя документ и добавляя смещенные
    /// объекты в чертеж.
    /// </summary>
    public void ApplyOffsets()
    {
        // Empty or unparsable text yields no distances, so nothing is written.
        if (_distances is null || _distances.Distances.Count == 0)
        {
            return;
        }

        try
        {
            using (_document!.LockDocument())
                _offsetService.AddOffsetsToDrawing(_document, _offsetObjects, _distances);
        }
        catch (Exception exception)
        {
            ModPlusAPI.Windows.ExceptionBox.Show(exception);
        }

        _transientPreviewManager.ClearPreview();
    }

    private void UpdatePreview()
    {
        if (_distances is null || _distances.Distances.Count == 0)
        {
            _transientPreviewManager.ClearPreview();
            return;
        }

        _transientPreviewManager.UpdatePreview(_document!, _offsetObjects, _distances);
    }
}
