/*
 * Describes printable label strips. A base class fills an MSerit strip and an MEtiket label from
 * size values. Each derived class fixes one strip model by calling SeritHazirla from its
 * constructor with a name, a size text, a label height and a logo file. The base constructor runs
 * first, so every instance starts with new MSerit and MEtiket objects and SatirSayisi 10 before
 * the model's values are applied. ucListEtiket finds these classes by reflection and creates them
 * through a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MainApp.Etiketler
{
    public class BaseSeritEtiket
    {
        private MSerit _serit;
        public MSerit Serit
        {
            get { return _serit; }
            set { _serit = value; }
        }
        private MEtiket _etiket;
        public MEtiket Etiket
        {
            get { return _etiket; }
            set { _etiket = value; }
        }

        private string className;
        public string ClassName
        {
            set { className = value; }
            get { return className; }
        }
        /// <summary>
        /// Creates the strip and label objects that SeritHazirla writes into. SatirSayisi is set
        /// only here, since SeritHazirla does not touch it.
        /// </summary>
        public BaseSeritEtiket()
        {
            Serit = new MSerit();
            Etiket = new MEtiket();
            Serit.SatirSayisi = 10;
        }

        /// <summary>
        /// Derives the strip and label sizes from etiketBoy, and fixes the column count at 10 and
        /// the label width at 64 whatever is passed. Example for CSC16T, which passes 12.00:
        /// etiketBoy becomes 12.204, SatirBoy 12.204, SatirEn 64 * 5 = 320, Etiket.En 64, and
        /// Etiket.Boy 12.204 times Serit.Katsayi.
        /// </summary>
        public void SeritHazirla(int kolonSayi = 0, double satirBoy = 0, double satirEn = 0, string adi = "", string aciklama = "", double etiketBoy = 0, double etiketEn = 0, double leftMargin = 0, double rightMargin = 0, double topMargin = 0, double bottomMargin = 0, string logoAdi = "", bool grupVarmi = true)
        {
            // Scales the given height up by 1.7 percent before any other use, so both the row
            // height and the label height carry this factor.
            etiketBoy = etiketBoy * 1.017;
            etiketEn = 64;


            // A zero satirBoy, which every derived class here passes, makes the row as tall as the
            // scaled label.
            if (satirBoy == 0) satirBoy = etiketBoy;
            if (satirEn == 0) satirEn = 33.2 * Serit.Katsayi;


            Serit.KolonSayisi = 10;
            Serit.SatirBoy = satirBoy;
            // The row width spans five labels side by side, which is 320 with the fixed width of
            // 64.
            Serit.SatirEn = etiketEn * 5;//5 serit


            Serit.Adi = adi;
            Serit.Aciklama = aciklama;
            Serit.LogoAdi = logoAdi;
            // Logo files are looked up under /Etiketler/Resimler/. With an empty logoAdi the path
            // ends at the folder.
            Serit.LogoPath = "/Etiketler/Resimler/" + logoAdi;
            Serit.GrupVarmi = grupVarmi;

            // Only the label height is multiplied by Serit.Katsayi. The row height stored above is
            // not.
            Etiket.Boy = etiketBoy * Serit.Katsayi;
            Etiket.En = etiketEn;
            // Thickness takes left, top, right, bottom, so the margins are passed in a different
            // order from the parameter list.
            Etiket.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);

        }
    }

    public class CSC16T : BaseSeritEtiket
    {
        public CSC16T()
        {
            SeritHazirla(0, 0, 0, "CSC16T", "12 mm", 12.00, 67, 0.0, 0, 0, 0, "CSC16T.png");

        }
    }
    public class CTS10U : BaseSeritEtiket
    {
        public CTS10U()
        {
            SeritHazirla(0, 0, 0, "CTS10U", "10 mm", 10.00, 67, 0.0, 0, 0, 0, "CTS10U.png");

        }
    }

    public class CTS16U : BaseSeritEtiket
    {
        public CTS16U()
        {
            SeritHazirla(0, 0, 0, "CTS16U", "12 mm", 12.00, 67, 0.0, 0, 0, 0, "CTS16U.png");

        }
    }
    public class CTS25UN : BaseSeritEtiket
    {
        public CTS25UN()
        {
            SeritHazirla(0, 0, 0, "CTS25UN", "12 mm", 12.00, 65, 0.0, 0, 0, 0, "CTS25UN.png");

        }
    }
    public class CTS2_5UN : BaseSeritEtiket
    {
        public CTS2_5UN()
        {
            // Passes 5.04 rather than the 5 in the size text, which gives a label height of 5.04 *
            // 1.017 = 5.12568 before Katsayi.
            SeritHazirla(0, 0, 0, "CTS2.5UN", "5 mm", 5.04, 65, 0.0, 0, 0, 0, "CTS2_5UN.png");
        }
    }
    public class CTS35UN : BaseSeritEtiket
    {
        public CTS35UN()
        {
            SeritHazirla(0, 0, 0, "CTS35UN", "16 mm", 16, 67, 0.0, 0, 0, 0, "CTS35UN.png");

        }
    }
    public class CTS4UN : BaseSeritEtiket
    {
        public CTS4UN()
        {
            SeritHazirla(0, 0, 0, "CTS4UN", "6 mm", 6, 67, 0.0, 0, 0, 0, "CX_4.png");

        }
    }
    public class CTS50_70 : BaseSeritEtiket
    {
        public CTS50_70()
        {
            SeritHazirla(0, 0, 0, "CTS50/70N", "20.5 mm", 20.50, 67, 0.0, 0, 0, 0, "CTS50_70.png");

        }
    }
    public class CTS6U : BaseSeritEtiket
    {
        public CTS6U()
        {
            SeritHazirla(0, 0, 0, "CTS6U", "8 mm", 7.98, 65, 0.0, 0, 0, 0, "CTS6U.png");

        }
    }
    public class CTS95_120N : BaseSeritEtiket
    {
        public CTS95_120N()
        {
            SeritHazirla(0, 0, 0, "CTS95/120N", "27 mm", 27, 67, 0.0, 0, 0, 0, "CTS95_120N.png");

        }
    }
    public class CX_2_5 : BaseSeritEtiket
    {
        public CX_2_5()
        {
            SeritHazirla(0, 0, 0, "CX-2.50", "5 mm", 5.04, 65, 0.0, 0, 0, 0, "CX_2_5.jpg");

        }
    }
}
