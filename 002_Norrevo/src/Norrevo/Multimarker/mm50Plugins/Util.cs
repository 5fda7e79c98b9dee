/*
 * Loads a plugin assembly from a file path and returns a new instance of its first type whose
 * simple name is exactly mmPlugin, created through that type's parameterless constructor. Every
 * failure, including the case where no type matches, surfaces as an ApplicationException with a
 * fixed prefix.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using mm50simple;

namespace Norrevo.Multimarker.mm50Plugins
{
    public static class Util
    {
        public static mmPluginBase doLoadPlugin(string path)
        {
            try
            {
                mmPluginBase r = null;

                Assembly thisAssembly = Assembly.LoadFile( path );

                // codes for any plugins
                Type[] t = thisAssembly.GetTypes();
                for ( int i = 0; i < t.Length; i++ )
                {
                    Type s = t[ i ];
                    Debug.WriteLine( s.Name + "," + s.FullName );
                    // Name omits the namespace, so a matching type in any namespace counts, taken
                    // in GetTypes order.
                    if ( s.Name== "mmPlugin" )
                    {
                        r=( mmPluginBase )System.Activator.CreateInstance( s );
                        return r;
                    }
                }
                // #if マスターのプラグインが存在しない場合は エラー
                if ( r== null )
                    throw new System.ApplicationException( "拡張機能ではありません。" );

            }
            catch ( System.Reflection.ReflectionTypeLoadException ex )
            {
                System.Diagnostics.Debug.WriteLine( "# plugin load error: " + ex.Message );
                // Only the first loader exception's message is reported; the others are dropped.
                System.Diagnostics.Debug.WriteLine( "# plugin load error: " + ex.LoaderExceptions[0].Message );
                throw new System.ApplicationException( "（読み込み不能）" + ex.LoaderExceptions[0].Message );
            }
            catch ( System.Exception ex )
            {
                // Also catches the ApplicationException for no matching type and any failed cast,
                // rewrapping them with the prefix.
                System.Diagnostics.Debug.WriteLine( "# plugin load error: " + ex.Message );
                throw new System.ApplicationException( "（読み込み不能）" + ex.Message );
            }

            return null;
        }


    }
}
