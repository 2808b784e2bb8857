/*
 * Plain interface without COM attributes, exposing a count plus position-indexed getters for each
 * entry's label, double value and separate red, green and blue components as shorts rather than
 * one packed integer.
 */
namespace Mibelix.Banco.Controls.Charts.Interfaces;

public interface IFremdmittelbausteine4Clipping
{
    int count { get; }

    string getBezeichnung4Baustein(int pos);

    double getValue4Baustein(int pos);

    short getColorR4Baustein(int pos);

    short getColorG4Baustein(int pos);

    short getColorB4Baustein(int pos);
}
