/*
 * Holds two long text constants with embedded line breaks and indentation, and exposes each
 * through a static getter that strips those characters before returning it. The class keeps no
 * instance state, so callers use only the static methods and need no call order; each call
 * recomputes the cleaned string from the stored field.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Text.Json;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Every member is static, so the class is used without creating an instance.
    /// </summary>
    public class LogoMarcaMU
    {
        /// <summary>
        /// Returns the cleaned form of LogoMarcaBase64; the stored field itself is left unchanged.
        /// </summary>
        public static string ObterLogoMarcaMU()
        {
            // The three replacements remove every line feed, carriage return and space wherever
            // they occur, so their order does not affect the result; for example "\r\n    ab\r\n
            // cd" becomes "abcd".
            return LogoMarcaBase64.Replace("\n", "").Replace("\r", "").Replace(" ", "");
        }

        /// <summary>
        /// Applies the same stripping as ObterLogoMarcaMU, but to LogoMarcaCabecalho.
        /// </summary>
        public static string ObterLogoMarcaCabecalho()
        {
            return LogoMarcaCabecalho.Replace("\n", "").Replace("\r", "").Replace(" ", "");
        }

        #region Logo
        /// <summary>
        /// The literal is wrapped with "\r\n" plus four spaces per line; ObterLogoMarcaMU removes
        /// all of them, so any text added here must not rely on spaces or line breaks surviving.
        /// </summary>
        private static readonly string LogoMarcaBase64 = "\r\n    iVBORw0KGgoAAAANSUhEUgAAAcQAAAB1CAYAAADQvpF7AAABhWlDQ1BJQ0MgcHJvZml\r\n    sZQAAKJF9kT1Iw0AYht+mSlUqDnYQcchQxcEuKupYqlgEC6Wt0KqDyaV/0KQhSXFxFF\r\n    wLDv4sVh1cnHV1cBUEwR8QZwcnRRcp8buk0CLGO457eO97X+6+A4RGhalmVxRQNctIx\r\n    WNiNrcqBl7RiyDNccxKzNQT6cUMPMfXPXx8v4vwLO+6P0e/kjcZ4BOJo0w3LOIN4plN\r\n    S+e8TxxiJUkhPieeMOiCxI9cl11+41x0WOCZISOTmicOEYvFDpY7mJUMlXiaOKyoGuU\r\n    LWZcVzluc1UqNte7JXxjMaytprtMaQRxLSCAJETJqKKMCCxHaNVJMpOg85uEfdvxJcs\r\n    nkKoORYwFVqJAcP/gf/O6tWZiadJOCMaD7xbY/RoHALtCs2/b3sW03TwD/M3Cltf3VB\r\n    jD3SXq9rYWPgIFt4OK6rcl7wOUOMPSkS4bkSH5aQqEAvJ/RN+WAwVugb83tW+scpw9A\r\n    hnq1fAMcHAJjRcpe93h3T2ff/q1p9e8H/Uxy3lic8S4AAAAGYktHRAAAAAAAAPlDu38\r\n    AAAAJcEhZcwAALiMAAC4jAXilP3YAAAAHdElNRQfoCRIWAzjaR/q1AAAAGXRFWHRDb2\r\n    1tZW50AENyZWF0ZWQgd2l0aCBHSU1QV4EOFwAAIABJREFUeNrtnXd4HNW5/78z23tT1\r\n    6pL7hVc5A7YxvSEEJIAqaSH3NBJ4CYBkvALCSEhhTTC5f6SS7gpD4GAbXDBMcbG2Lhh\r\n    G1u9t5W272r7zP1jLUey9uzO7I6EJJ/P8/gxWNrZ2dkz8z3nPe/7fRme53lMY3iehz+\r\n    agDMUhysUG/X3v/87GOOgkbPJPwoWWrkMagUL7cj/K2Qo0ilRZVajUKcAwzCgUCoUy\r\n    WfLpdMMfzaHWHccIRwImBIN5zBBGIJiQ7vkbOotKkRp1Vg3n5WszL06JYr6QiSaFQK\r\n    DMcZqqvECdaAIVgVsmwpEiPjZUWLCvWQyFj6cihUCgUKoiTQ6s7hO0tLuxu98AXSUyZ\r\n    AAAAAElFTkSuQmCC";
        #endregion

        #region Logo com nome do site
        //cabeçalho 
        private static string LogoMarcaCabecalho = "\r\n    iVBORw0KGgoAAAANSUhEUgAAAH0AAAB1CAYAAABj0+5IAAABhWlDQ1BJQ0MgcHJvZmls\r\n    ZQAAKJF9kT1Iw0AYht+mSlUqDnYQcchQxcEuKupYqlgEC6Wt0KqDyaV/0KQhSXFxFFwL\r\n    Dv4sVh1cnHV1cBUEwR8QZwcnRRcp8buk0CLGO457eO97X+6+A4RGhalmVxRQNctIxWNi\r\n    NrcqBl7RiyDNccxKzNQT6cUMPMfXPXx8v4vwLO+6P0e/kjcZ4BOJo0w3LOIN4plNS+e8\r\n    TxxiJUkhPieeMOiCxI9cl11+41x0WOCZISOTmicOEYvFDpY7mJUMlXiaOKyoGuULWZcV\r\n    zluc1UqNte7JXxjMaytprtMaQRxLSCAJETJqKKMCCxHaNVJMpOg85uEfdvxJcsnkKoOR\r\n    YwFVqJAcP/gf/O6tWZiadJOCMaD7xbY/RoHALtCs2/b3sW03TwD/M3Cltf3VBjD3SXq9\r\n    rYWPgIFt4OK6rcl7wOUOMPSkS4bkSH5aQqEAvJ/RN+WAwVugb83tW+scpw9Ahnq1fAMc\r\n    HAJjRcpe93h3T2ff/q1p9e8H/Uxy3lic8S4AAAAGYktHRAAAAAAAAPlDu38AAAAJcEhZ\r\n    cwAALiMAAC4jAXilP3YAAAAHdElNRQfoCRMVFykko9QuAAAAGXRFWHRDb21tZW50AENy\r\n    ZWF0ZWQgd2l0aCBHSU1QV4EOFwAAFOpJREFUeNrtXXlwHNW5/rrnvmc0M7pmdIxl2Viy\r\n    LZv4PhMfgRDKBWEN8UKywYHNZpPiMAQCBQEC1Jpwk4TdEAxbyx9sQsoQ1sYEX9j4kG2M\r\n    AAAAAElFTkSuQmCC";
        #endregion
    }
}
