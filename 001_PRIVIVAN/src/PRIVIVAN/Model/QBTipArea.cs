/*
 * Keeps the tips recorded for one area as a list with unique tip ids: addTip ignores an id already
 * present and otherwise stores an entry whose text key joins area and id with an underscore, and
 * containsTip checks by id.
 */
using System;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
    public class QBTipArea
    {
        public List<QBTipEntry> tiplist;

        public QBTipArea()
        {
            tiplist = new List<QBTipEntry>();
        }

        public void addTip(int tipid, string area)
        {
            foreach (QBTipEntry qbt in tiplist)
            {
                if (qbt.tipid == tipid)
                {
                    return;
                }
            }
            tiplist.Add(new QBTipEntry(tipid, area, String.Format("{0}_{1}", area, tipid)));
        }

        public bool containsTip(int tipid)
        {
            foreach (QBTipEntry qbt in tiplist)
            {
                if (qbt.tipid == tipid)
                {
                    return true;
                }
            }
            return false;
        }
        
    }

}
