using Teigha.Colors;
using Teigha.DatabaseServices;

namespace peldeNia.Models
{
    /// <summary>
    /// Размерный стиль
    /// </summary>
    public class DimStyleData
    {
        /// <summary>
        /// Имя размерного стиля
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Количество десятичных знаков в угловых размерах
        /// </summary>
        public int Dimadec { get; set; }

        /// <summary>
        /// Стрелка
        /// </summary>
        public ObjectId Dimblk { get; set; }

        /// <summary>
        /// Dimblk1
        /// </summary>
        public ObjectId Dimblk1 { get; set; }

        /// <summary>
        /// Dimblk2
        /// </summary>
        public ObjectId Dimblk2 { get; set; }

        /// <summary>
        /// Длинна выносной линии (если выключено тригером DimfxlenOn)
        /// </summary>
        public double Dimfxlen { get; set; }

        /// <summary>
        /// Длинна выносной линии (Если true - действует DIMFXL значение. Если false - DIMEXE значение)
        /// </summary>
        public bool DimfxlenOn { get; set; }

        /// <summary>
        /// Текст размера
        /// </summary>
        public string Dimpost { get; set; }

        /// <summary>
        /// Текст допуска
        /// </summary>
        public string Dimapost { get; set; }

        /// <summary>
        /// Устанавливает, нули будут выпущены или будут отображаться
        /// </summary>
        public int Dimzin { get; set; }

        /// <summary>
        /// Стиль текста размера верхний(действителен только при включонном тригере DimtolOff)
        /// </summary>
        public bool Dimupt { get; set; }

        /// <summary>
        /// Устанавливает, нули будут выпущены или будут отображаться(допуски)
        /// </summary>
        public int Dimtzin { get; set; }

        /// <summary>
        /// Высота текста размера
        /// </summary>
        public double Dimtxt { get; set; }

        /// <summary>
        /// Десятичный разделитель(при значении "0" будет использоватся десятичный разделитель по умолчанию)
        /// </summary>
        public char Dimdsep { get; set; }

        /// <summary>
        /// Dimclrt
        /// </summary>
        public Color Dimclrt { get; set; }

        /// <summary>
        /// Задаёт цвет заливки текста размера.
        /// </summary>
        public Color Dimtfillclr { get; set; }

        /// <summary>
        /// Dimclre
        /// </summary>
        public Color Dimclre { get; set; }

        /// <summary>
        /// Dimclrd
        /// </summary>
        public Color Dimclrd { get; set; }

        /// <summary>
        /// Dimazin
        /// </summary>
        public int Dimazin { get; set; }

        /// <summary>
        /// Управляет расположением обозначения дуги при измерении дуги. В зависимости от значения, обозначение дуги может появляться перед текстом размера, над текстом размера или вообще не показываться.
        /// </summary>
        public int Dimarcsym { get; set; }

        /// <summary>
        /// Dimtvp
        /// </summary>
        public double Dimtvp { get; set; }

        /// <summary>
        /// Dimtsz
        /// </summary>
        public double Dimtsz { get; set; }

        /// <summary>
        /// Dimtp
        /// </summary>
        public double Dimtp { get; set; }

        /// <summary>
        /// Dimtolj
        /// </summary>
        public int Dimtolj { get; set; }

        /// <summary>
        /// Dimtol
        /// </summary>
        public bool Dimtol { get; set; }

        /// <summary>
        /// Dimtoh
        /// </summary>
        public bool Dimtoh { get; set; }

        /// <summary>
        /// Dimtofl
        /// </summary>
        public bool Dimtofl { get; set; }

        /// <summary>
        /// Dimtmove
        /// </summary>
        public int Dimtmove { get; set; }

        /// <summary>
        /// Dimtm
        /// </summary>
        public double Dimtm { get; set; }

        /// <summary>
        /// Dimtix
        /// </summary>
        public bool Dimtix { get; set; }

        /// <summary>
        /// Dimtih
        /// </summary>
        public bool Dimtih { get; set; }

        /// <summary>
        /// Dimtfill
        /// </summary>
        public int Dimtfill { get; set; }

        /// <summary>
        /// Dimdli
        /// </summary>
        public double Dimdli { get; set; }

        /// <summary>
        /// Dimaunit
        /// </summary>
        public int Dimaunit { get; set; }

        /// <summary>
        /// Dimaltz
        /// </summary>
        public int Dimaltz { get; set; }

        /// <summary>
        /// Dimfrac
        /// </summary>
        public int Dimfrac { get; set; }

        /// <summary>
        /// Dimtdec
        /// </summary>
        public int Dimtdec { get; set; }

        /// <summary>
        /// Dimtad
        /// </summary>
        public int Dimtad { get; set; }

        /// <summary>
        /// Dimsoxd
        /// </summary>
        public bool Dimsoxd { get; set; }

        /// <summary>
        /// Dimse1
        /// </summary>
        public bool Dimse1 { get; set; }

        /// <summary>
        /// Dimse2
        /// </summary>
        public bool Dimse2 { get; set; }

        /// <summary>
        /// Dimsd1
        /// </summary>
        public bool Dimsd1 { get; set; }

        /// <summary>
        /// Dimsd2
        /// </summary>
        public bool Dimsd2 { get; set; }

        /// <summary>
        /// Dimscale
        /// </summary>
        public double Dimscale { get; set; }

        /// <summary>
        /// Dimsah
        /// </summary>
        public bool Dimsah { get; set; }

        /// <summary>
        /// Dimrnd
        /// </summary>
        public double Dimrnd { get; set; }

        /// <summary>
        /// Dimlwe
        /// </summary>
        public LineWeight Dimlwe { get; set; }

        /// <summary>
        /// Dimlwd
        /// </summary>
        public LineWeight Dimlwd { get; set; }

        /// <summary>
        /// Dimdle
        /// </summary>
        public double Dimdle { get; set; }

        /// <summary>
        /// Dimatfit
        /// </summary>
        public int Dimatfit { get; set; }

        /// <summary>
        /// Dimaltu
        /// </summary>
        public int Dimaltu { get; set; }

        /// <summary>
        /// Dimlunit
        /// </summary>
        public int Dimlunit { get; set; }

        /// <summary>
        /// Dimltype
        /// </summary>
        public ObjectId Dimltype { get; set; }

        /// <summary>
        /// Dimltex1
        /// </summary>
        public ObjectId Dimltex1 { get; set; }

        /// <summary>
        /// Dimltex2
        /// </summary>
        public ObjectId Dimltex2 { get; set; }

        /// <summary>
        /// Dimlim
        /// </summary>
        public bool Dimlim { get; set; }

        /// <summary>
        /// Dimlfac
        /// </summary>
        public double Dimlfac { get; set; }

        /// <summary>
        /// Dimldrblk
        /// </summary>
        public ObjectId Dimldrblk { get; set; }

        /// <summary>
        /// Dimjust
        /// </summary>
        public int Dimjust { get; set; }

        /// <summary>
        /// Dimjogang
        /// </summary>
        public double Dimjogang { get; set; }

        /// <summary>
        /// Dimgap
        /// </summary>
        public double Dimgap { get; set; }

        /// <summary>
        /// Dimtfac
        /// </summary>
        public double Dimtfac { get; set; }

        /// <summary>
        /// Dimexo
        /// </summary>
        public double Dimexo { get; set; }

        /// <summary>
        /// Dimexe
        /// </summary>
        public double Dimexe { get; set; }

        /// <summary>
        /// Dimdec
        /// </summary>
        public int Dimdec { get; set; }

        /// <summary>
        /// Dimcen
        /// </summary>
        public double Dimcen { get; set; }

        /// <summary>
        /// Dimasz
        /// </summary>
        public double Dimasz { get; set; }

        /// <summary>
        /// Устанавливает, нули будут выпущены или будут отображаться в единицах допуска.
        /// </summary>
        public int Dimalttz { get; set; }

        /// <summary>
        /// Устанавливает число десятичных знаков в альтернативных единицах допусков.
        /// </summary>
        public int Dimalttd { get; set; }

        /// <summary>
        /// Округляет альтернативные единицы размеров в DIMRND до ближайшего десятичного разряда.
        /// </summary>
        public double Dimaltrnd { get; set; }

        /// <summary>
        /// Устанавливает масштабный коэффициент для альтернативных единиц измерения размеров.
        /// </summary>
        public double Dimaltf { get; set; }

        /// <summary>
        /// Устанавливает число десятичных знаков для альтернативных единиц размеров.
        /// </summary>
        public int Dimaltd { get; set; }

        /// <summary>
        /// Управляет отображением альтернативных единиц размеров.
        /// </summary>
        public bool Dimalt { get; set; }

        /// <summary>
        /// Dimannotative
        /// </summary>
        public AnnotativeStates Annotative { get; set; }

        /// <summary>
        /// DIMSAV
        /// </summary>
        public bool HasSaveVersionOverride { get; set; }

        /// <summary>
        /// Текстовый стиль
        /// </summary>
        public ObjectId Dimtxsty { get; set; }
    }
}
