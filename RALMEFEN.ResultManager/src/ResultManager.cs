/*
 * Finds result types by loading "*Results.dll" assemblies on a background STA thread started by
 * the constructor. It caches cloned metadata per result Id, and GetResults returns null until that
 * scan completes. Calculate registers a status and a completed-results list for the source, then
 * starts a task. The task calculates each requested result only after recursively calculating its
 * dependency and any selected point results, and collects every error in the shared status. When
 * the task finishes it removes both entries for the source. Only one run per source can be in
 * flight; a second call gets an error status at once. CreateResult loads the assembly recorded in
 * the metadata again to build a new result instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using TypedUnits;

namespace RALMEFEN.ResultManager;

public class ResultManager : IResultManager , IDisposable
{
    private static Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Kept so that Dispose can mark a scan that is still running as a background thread.
    /// </summary>
    private Thread? _scanThrd;

    private ResultMetadataCollection _metadataCache = new ResultMetadataCollection();
    /// <summary>
    /// Written by the scan thread and read by callers on other threads; it moves from InProgress to
    /// Completed once.
    /// </summary>
    private volatile EResultStatus _readyStatus = EResultStatus.InProgress;
    /// <summary>
    /// The presence of a source key marks a run in progress. Calculate uses it to reject
    /// overlapping runs on the same source.
    /// </summary>
    private ConcurrentDictionary<IResultData , ResultStatus> _resultStatusMap = new ConcurrentDictionary<IResultData , ResultStatus>();
    /// <summary>
    /// Lists the results already calculated in the current run for each source, so that
    /// GetDependenciesOf can skip them.
    /// </summary>
    private ConcurrentDictionary<IResultData , List<IResult>> _resultsComplete = new ConcurrentDictionary<IResultData , List<IResult>>();

    public ResultManager ( string pluginFolder )
    {
        // Scans the application's base directory first. The plugin folder is scanned only when it
        // is non-empty, exists and is a different path after normalization, so the same folder is
        // not loaded twice.
        _scanThrd = new Thread( () =>
        {
            //Scan for results in calling assembly folder
            ScanResultModules( AppDomain.CurrentDomain.BaseDirectory );
            //Scan for results in application plugins folder
            if ( pluginFolder != string.Empty  && Directory.Exists( pluginFolder )
                  && NormalizePath( pluginFolder ) != NormalizePath( AppDomain.CurrentDomain.BaseDirectory ) )
            {                
                ScanResultModules( pluginFolder );
            }

            // If either scan throws, this line is never reached, the status stays InProgress and
            // GetResults keeps returning null.
            _readyStatus = EResultStatus.Completed;
        } );
        _scanThrd.SetApartmentState( ApartmentState.STA );
        _scanThrd.Start();
    }

    /// <summary>
    /// For example, "C:\Plugins\" and "c:\plugins" both become "C:\PLUGINS", so they compare as the
    /// same folder.
    /// </summary>
    private static string NormalizePath ( string path )
    {
        return Path.GetFullPath( path ).TrimEnd( Path.DirectorySeparatorChar ,
            Path.AltDirectorySeparatorChar ).ToUpperInvariant();
    }

    public EResultStatus ReadyStatus => _readyStatus;

    #region SCAN

    private void ScanResultModules ( string folder )
    {
        var dllList = new DirectoryInfo( folder );
        foreach ( var file in dllList.GetFiles( "*Results.dll" ) )
        {
            Assembly p = Assembly.LoadFrom( file.FullName );

            foreach ( Type t in p.GetTypes() )
            {
                // Picks concrete types that implement an interface named IResult. Each one is
                // instantiated, which needs a public parameterless constructor, and is then
                // treated as ResultMetadata.
                if ( t.GetInterface( "IResult" ) != null && ! t.IsAbstract )
                {
                    var r = Activator.CreateInstance( t ) as ResultMetadata;
                    Console.WriteLine(r?.Name);
                    // The cache stores a clone carrying the DLL path that CreateResult later
                    // loads. A later type with the same Id overwrites the earlier entry.
                    var info = r?.DeepClone();
                    info!.Path = file.FullName;
                    this._metadataCache[r!.Id] = info;
                }
            }
        }
    }

    #endregion SCAN

    #region CALCULATE

    /// <summary>
    /// Returns the prerequisites to calculate before the given result: its Dependency, and the
    /// value of every PointResult-typed property. A non-empty dependency list with no Dependency
    /// throws MissingDependency. A selected result that is not a point result throws
    /// ExpectedPointResult.
    /// </summary>
    private ResultCollection GetDependenciesOf ( ResultStatus status , ResultCollection complete ,
        IResultData source , IResult result )
    {
        var toCalc = new ResultCollection();
        if ( result.Dependencies != null && result.Dependencies.Count > 0 )
        {
            if ( result.Dependency != null )
            {
                result.Dependencies.Find( x => result.Dependency.Id == x );
                if ( !_resultsComplete[source].Contains( result ) )
                    toCalc.Add( result.Dependency );
            }
            else
                throw new ResultCalculationException( EResultError.MissingDependency );
        }

        foreach ( var prop in result.Properties.Values )
        {
            if ( prop.Type == EPropertyType.PointResult )
            {
                if ( prop.Value is IResult r )
                {
                    if ( ! r.IsPointResult )
                        throw new ResultCalculationException( EResultError.ExpectedPointResult );
                    if ( ! _resultsComplete[source].Contains( r ) )
                        toCalc.Add( r );
                }
            }
        }

        return toCalc;
    }

    /// <summary>
    /// Works depth first: the prerequisites of each result are calculated before the result itself.
    /// Cancellation is checked before each result and again after its prerequisites. An error is
    /// recorded and the loop moves on. The result is marked complete even when it failed, so it is
    /// not tried again in this run.
    /// </summary>
    private void CalculateSync ( ResultStatus status , ResultCollection resultsToCalc , ResultCollection complete ,
        IResultData source , Amount limitStart , Amount limitEnd)
    {
        foreach ( IResult r in resultsToCalc )
        {
            if ( status.Code == EResultStatus.Cancelled )
            {
                _logger.Debug( $"Cancelled calculation of run {source.TestID}" );

                return;
            }

            try
            {
                var prereqs = GetDependenciesOf( status , complete , source , r );
                CalculateSync( status , prereqs , complete , source , limitStart , limitEnd );

                if ( status.Code == EResultStatus.Cancelled )
                    return;
                // Passes no CalculationValues collection.
                var error = r.Calculate( source , limitStart , limitEnd , null );
                
                if ( error != EResultError.Success )
                {
                    status.Errors.Add( new ResultError( error , r ) );
                    status.Code = EResultStatus.Error;
                }
            }
            catch ( ResultCalculationException ex )
            {
                _logger.Error( ex, "CalculateSync - ResultCalculationException" );
                status.Errors.Add( new ResultError( ex , r ) );
                status.Code = EResultStatus.Error;
            }
            catch ( Exception ex )
            {
                _logger.Error( ex, "CalculateSync" );
                status.Errors.Add( new ResultError( ex.Message , r ) );
                status.Code = EResultStatus.Error;
            }

            _resultsComplete[source].Add( r );
        }
    }

    #endregion CALCULATE

    #region INTERFACE IMPLEMENTATION

    public IResultStatus Calculate ( ResultCollection results , IResultData source , Amount limitStart ,
        Amount limitEnd , bool disposeSource = false)
    {
        _logger.Trace( $"ResultManager.Calculate - testID={source.TestID}, results={results.Count}" );
        var status = new ResultStatus();

        // A source that is already registered gets a ResultInProgress error status, and no task is
        // started.
        if ( _resultStatusMap.ContainsKey( source ) )
        {
            status.Errors.Add( new ResultError( EResultError.ResultInProgress , source ) );
            status.Code = EResultStatus.Error;

            return status;
        }

        // Both entries are registered before the task starts, so the returned status is in the map
        // for the whole run.
        _resultStatusMap[source] = status;
        _resultsComplete[source] = new List<IResult>();

        var t = new Task( () =>
        {
            // The requested list is passed both as the work list and as the complete parameter.
            CalculateSync( status , results , results , source , limitStart , limitEnd) ; //calls inner recursive calc

            // Only an InProgress status becomes Completed; an Error or Cancelled code set during
            // the run is kept.
            if ( status.Code == EResultStatus.InProgress )
                status.Code = EResultStatus.Completed;

            // Removing the entries allows the same source to be calculated again, and happens
            // before the optional dispose of the source.
            _resultStatusMap.TryRemove( source , out _ );
            _resultsComplete.TryRemove( source! , out _ );
            
            if(disposeSource)
                source!.Dispose();

            return;
        } );

        t.Start();

        // Returns at once while the task is still running. The caller follows progress through the
        // status object, which the task keeps updating.
        return status;
    }

    /// <summary>
    /// Loads the assembly at the cached path and creates every concrete IResult type in turn until
    /// one has the requested Id. It returns null when the Id is not cached or no type matches.
    /// </summary>
    public IResult? CreateResult ( IResultMetadata resultInfo )
    {
        if ( _metadataCache.TryGetValue( resultInfo.Id , out var info ) )
        {
            foreach ( Type t in Assembly.LoadFrom( ( info as ResultMetadata )!.Path ).GetTypes() )
            {
                if ( t.GetInterface( "IResult" ) != null && ! t.IsAbstract )
                {
                    var r = Activator.CreateInstance( t ) as IResult;
                    if ( r!.Id == resultInfo.Id )
                        return r;
                }
            }
        }

        return null;
    }

    public ResultMetadataCollection? GetResults ()
    {
        // Returns null while the scan is still in progress, so callers never see a partly filled
        // cache.
        return _readyStatus != EResultStatus.Completed ? null : this._metadataCache;
    }

    #endregion INTERFACE IMPLEMENTATION
    
    private bool disposed = false;

    /// <summary>
    /// Does not stop a scan that is still running. It marks the thread as background so it cannot
    /// keep the process alive. The flag makes repeated calls do nothing, and the finalizer path
    /// leaves the thread alone.
    /// </summary>
    protected virtual void Dispose( bool disposing)
    {
        if(!disposed)
        {
            if (disposing && _scanThrd is { IsAlive: true })
            {
                _scanThrd.IsBackground = true;
            }

            disposed = true; 
        }
    }
    
    public void Dispose()
    {
        Dispose( true); 
        GC.SuppressFinalize ( this );
    }
    
    ~ResultManager()
    {
        Dispose( false); 
    }
}
