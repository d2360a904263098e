/*
 * Handler type receiving observable SprezarkaPoint data and an int.
 */
using Microsoft.Research.DynamicDataDisplayM10.DataSources;
using BrameRio.Model;

namespace BrameRio.View
{
    public delegate void NowaPracaSprezarkiEventHandler(ObservableDataSource<SprezarkaPoint> obsColl, int sprezarka);
}
