/*
 * Delegate types for the crawl's reports: an error for a whole start address, one image's error or
 * success, one page's status, and the end of one start address.
 */
using System;

namespace ImageSearch.Module
{
    public delegate void CollectErrorEventHandler(object sender, Exception ex);

    public delegate void CollectSingleErrorEventHandler(object sender, Exception ex);

    public delegate void CollectSingleOkEventHandler(object sender, ReportModel rm);

    public delegate void CollectStatusEventHandler(object sender, ReportModel rm);

    public delegate void CollectFinishedEventHandler(object sender, EventArgs e);
}
