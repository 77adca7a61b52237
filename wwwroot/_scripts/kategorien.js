// Folders page (kategorien.aspx): the folders; one is edited in the middle frame.
$(document).ready(function () {
    xrmgrid.ListPage('get_grid_cat', 'kategorien_edit.aspx');
});
