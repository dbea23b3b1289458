/*
 * Holds one recorded tip: its id, its area, its text key and a PRIVIVANTime that both constructors
 * create with no arguments rather than from any game time.
 */
namespace PRIVIVAN.Model
{
    public class QBTipEntry
    {
        public PRIVIVANTime received;
        public int tipid;
        public string area;
        public string locastring;

        public QBTipEntry()
        {
            tipid = 0;
            area = "";
            locastring = "";
            received = new PRIVIVANTime();
        }

        public QBTipEntry(int id, string areacode, string loca)
        {
            received = new PRIVIVANTime();
            this.tipid = id;
            this.area = areacode;
            this.locastring = loca;
        }
    }
}
