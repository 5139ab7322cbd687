<!-- Stand-in for the app under test's page: one plug-in app whose visual tree is the inline XAML below. -->
<html>
<body>
<object type="application/x-silverlight-2" width="400" height="300">
<param name="source" value="#app"/>
</object>
<script type="text/xaml" id="app">
<Canvas xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
<Button x:Name="SubmitButton" Content="Submit" Tag="report.csv"/>
</Canvas>
</script>
</body>
</html>
